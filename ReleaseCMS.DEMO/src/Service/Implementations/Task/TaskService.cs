/*
 * Builds a list of ATA task records from an Excel workbook, keeps it as an XML data file, and
 * exposes it through Tasks. InitServiceData decides where the list comes from. When the XML data
 * file is missing, it reads the workbook from a different setting, generates task and check
 * filters, and saves the result. Otherwise it deserializes the saved XML. Each assignment to Tasks
 * raises OnTasksChanged. Most read and save failures are turned into notifications or console
 * output plus a null or false result, and cancellation is caught at each level.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ClosedXML.Excel;

using Notification.Wpf.Classes;

using ReleaseCMS.DEMO.Classes.Tasks;
using ReleaseCMS.DEMO.Properties;
using ReleaseCMS.DEMO.Service.Interfaces.Task;
using ReleaseCMS.DEMO.ViewModels.Tasks;
using ReleaseCMS.DEMO.Views.Tasks;

using FendeVel.Utilities.Serializer;
using FendeVel.Utilities.WPF.Notifications;

namespace ReleaseCMS.DEMO.Service.Implementations.Task;

public class TaskService : ITaskService
{
    /// <summary>
    /// The setter raises OnTasksChanged on every assignment, even when the same list is assigned
    /// again.
    /// </summary>
    public List<BstoAtaTask_info> Tasks
    {
        get => _Tasks;
        set
        {
            _Tasks = value;
            OnTasksChanged?.Invoke();
        }
    }
    /// <summary>
    /// Starts as an empty list, so readers see no tasks until InitServiceData assigns a loaded
    /// list.
    /// </summary>
    private List<BstoAtaTask_info> _Tasks = new();

    public Action? OnTasksChanged { get; set; }

    /// <summary>
    /// ConfigureAwait(false) lets the Tasks assignment, and so OnTasksChanged, run on a thread-pool
    /// thread rather than the caller's thread. A null result from either branch becomes an empty
    /// list.
    /// </summary>
    public async void InitServiceData()
    {
        // The check is on the XML data file, while the read below uses the separate workbook path
        // setting.
        if(!File.Exists(Settings.Default.TasksDataFilePath))
        {
            try
            {
                Tasks = (await ReadTaskDataBaseFromFileAndSaveAfterAsync(Settings.Default.TasksDatabaseFilePath, true).ConfigureAwait(false))?.ToList() ?? new();
            }
            catch(OperationCanceledException)
            {
                // After cancellation Tasks is not reassigned, so it keeps its previous list and no
                // change is raised.
                Notifier.ShowCancellation();
            }
        }
        else
        {
            Tasks = LoadTasksFromFile(Settings.Default.TasksDataFilePath)?.ToList() ?? new();
        }
    }

    /// <summary>
    /// Unlike the async variant, this saves before the filters are generated, and it returns the
    /// same array.
    /// </summary>
    public IEnumerable<BstoAtaTask_info>? ReadTaskDataBaseFromFileAndSaveAfter(string FilePath, bool GenerateTasks)
    {
        var tasks = ReadTasksDataBaseFromFile(FilePath)?.ToArray();
        if(tasks is { Length: > 0 })
            Save(Settings.Default.TasksDataFilePath, tasks);
        if(!GenerateTasks) return tasks;
        var tasks_filters = tasks.GenerateTasksFilters();
        tasks_filters.GenerateChecksFilters();
        return tasks;
    }

    public async System.Threading.Tasks.Task<IEnumerable<BstoAtaTask_info>?> ReadTaskDataBaseFromFileAndSaveAfterAsync(string FilePath, bool GenerateTasks)
    {
        using var progress = Notifier.ShowProgressBar("Read Task DB");

        await TaskEx.YieldAsync();
        progress.Report((null, "Reading from default data", default, true));
        var tasks = ReadTasksDataBaseFromFile(FilePath, progress, progress.Cancel)?.ToArray();

        // The tokens are checked between stages so that cancelling the progress bar stops work
        // before each generation step. The OperationCanceledException escapes to InitServiceData.
        if(GenerateTasks && tasks is not null)
        {
            progress.Cancel.ThrowIfCancellationRequested();

            progress.Report((null, default, "Generate Task", true));
            var tasks_filters = tasks.GenerateTasksFilters(progress, progress.Cancel);

            progress.Cancel.ThrowIfCancellationRequested();
            progress.Report((null, default, "Generate Checks", true));
            tasks_filters.GenerateChecksFilters(progress, progress.Cancel);
        }

        // A null or empty read leaves any existing data file untouched.
        if(tasks is { Length: > 0 })
            Save(Settings.Default.TasksDataFilePath, tasks, progress);

        return tasks;
    }

    /// <summary>
    /// Returns null when the path is blank or missing, when reading is cancelled, or when any
    /// exception occurs. The last two also show a notification.
    /// </summary>
    public IEnumerable<BstoAtaTask_info>? ReadTasksDataBaseFromFile(string path,
        IProgress<(double? Value, string? Category, string? OperationDescription, bool? IsTerminated)>? progress = null,
        CancellationToken cancel = default)
    {
        try
        {
            if(path.IsNullOrWhiteSpace() || !File.Exists(path)) return null;

            var tasks = new List<BstoAtaTask_info>();
            using var workbook = new XLWorkbook(path);
            // The match is case-sensitive, so only sheets whose name contains "ATA" in capitals
            // are read.
            var work_sheets = workbook.Worksheets.Where(s => s.Name.Contains("ATA")).ToArray();
            var index       = 1;
            foreach(var sheet in work_sheets)
            {
                var task = new BstoAtaTask_info();

                // Takes the second space-separated word of the sheet name, so "ATA 21" gives "21".
                // A name with no space throws, and the general handler below reports it.
                var full_ata_number    = sheet.Name.Split(' ')[1];
                var full_systemName    = sheet.Cell(1,1).GetString().Split('-');
                // Cell A1 is split on '-'. "21-Air Conditioning" has two parts and gives "Air
                // Conditioning". Longer names are rejoined from the second part on by
                // GetSystemName.
                var reduce_systemName = full_systemName.Length == 2 
                    ? full_systemName[1].Trim(' ') 
                    : GetSystemName(full_systemName).Trim(' ');

                task.ATA                            = full_ata_number;
                task.SystemName                     = reduce_systemName;
                //ReSharper disable once AccessToDisposedClosure
                cancel.ThrowIfCancellationRequested();
                // Integer percentage of sheets done, so the third of four sheets reports 3*100/4 =
                // 75.
                var progress_int = index++ * 100 / work_sheets.Length;
                //ReSharper disable once AccessToDisposedClosure
                progress?.Report((progress_int, $"Read ATA {full_ata_number}", default, true));
                var scheduled_maintenance_src = new List<ScheduledMaintenanceData>();
                foreach(var row in sheet.RowsUsed())
                {
                    cancel.ThrowIfCancellationRequested();
                    var row_number = row.RowNumber();
                    // Rows 1 to 3 are header rows.
                    if(row_number < 4) continue;
                    string[] task_number;
                    // A merged cell only holds its value in the top-left cell, so the text is read
                    // from the first row of the merged range covering column D. The same applies
                    // to column E below.
                    if(row.Cell(4).IsMerged())
                    {
                        var task1 = sheet.MergedRanges.First(r => r.Contains($"D{row_number}")).FirstRow().Cell(1).GetString();
                        task_number = task1
                           .Split(new[] { '\r', '\n' })
                           .Select(t => t.Trim(new[] { '\n', '\r' }))
                           .Where(t => t.IsNotNullOrWhiteSpace())
                           .ToArray();
                    }
                    else
                    {
                        task_number = row.Cell(4).GetString()
                           .Split(new[] { '\r', '\n' })
                           .Select(t => t.Trim(new[] { '\n', '\r' }))
                           .Where(t => t.IsNotNullOrWhiteSpace())
                           .ToArray();
                    }

                    string[] task_description;
                    if(row.Cell(5).IsMerged())
                        task_description = sheet.MergedRanges.First(r => r.Contains($"E{row_number}")).FirstRow().Cell(1)
                           .GetString().Split(new[] { '\r', '\n' })
                           .Select(t => t.Trim(new[] { '\n', '\r' }))
                           .Where(t => t.IsNotNullOrWhiteSpace())
                           .ToArray();
                    else
                        task_description = row.Cell(5).GetString()
                           .Split(new[] { '\r', '\n' })
                           .Select(t => t.Trim(new[] { '\n', '\r' }))
                           .Where(t => t.IsNotNullOrWhiteSpace())
                           .ToArray();

                    // Column H may list several comma-separated sources, and each source produces
                    // its own entry. An empty cell still splits into one empty source, so every
                    // data row yields at least one entry.
                    var sources = row.Cell(8).GetString().Split(',').Select(s => s.Trim()).ToArray();
                    foreach(var source in sources)
                    {
                        // The arrays are cloned so that entries from the same row do not share
                        // array instances.
                        var smd = new ScheduledMaintenanceData { TaskNo = (string[])task_number.Clone(), TaskDescription = (string[])task_description.Clone() };
                        var data = new Task_Data
                        {
                            Cms = new()
                            {
                                // A blank or non-integer ID gives 0, a task of no fault
                                FaultID = row.Cell(6).TryGetValue<int>(out var fault_id) ? fault_id : 0,
                                TroubleshootingText = row.Cell(7).GetString(),
                                Source = source,
                                SystemCode = row.Cell(9).GetString()
                            },
                            Mmel = new()
                            {
                                EASA_MMEL = GetMELData(sheet.Range(row_number, 10, row_number, 14)),
                                IAC_MMEL = GetMELData(sheet.Range(row_number, 15, row_number, 19)),
                                FAVT_MMEL = GetMELData(sheet.Range(row_number, 20, row_number, 24)),
                                MAK_MMEL = GetMELData(sheet.Range(row_number, 25, row_number, 29))
                            },
                            Acms = new()
                            {
                                Code = row.Cell(30).GetString(),
                                EventName = row.Cell(31).GetString(),
                                Algorithm = row.Cell(32).GetString(),
                            },
                            Fim = new()
                            {
                                FDE = row.Cell(33).GetString(),
                                FIM_Task = row.Cell(34).GetString(),
                                FIM_ref_eng = row.Cell(35).GetString(),
                                FIM_ref_ru = row.Cell(36).GetString(),
                            },
                            InteractiveTest = row.Cell(37).GetString().ToLower() == "yes",
                            InteractiveTestLink = row.Cell(38).GetString(),
                        };
                        smd.Data = data;
                        scheduled_maintenance_src.Add(smd);
                    }
                }

                // Each sheet becomes one record holding every entry read from its rows.
                task.Tasks = scheduled_maintenance_src.ToArray();
                tasks.Add(task);
            }

            return tasks;
        }
        catch(OperationCanceledException)
        {
            Notifier.Show("Operation was cancelled", NotifyType.Warning, "Сancellation", TimeSpan.FromSeconds(5));
        }
        catch(Exception error)
        {
            Notifier.Show($"Task Db has critical errors {error.Message}", NotifyType.Error, "Errors", TimeSpan.FromSeconds(15));
        }
        return null;
    }

    /// <summary>
    /// Joins every part after the first with '-' and then trims trailing dashes. For example, ["21
    /// ", " A", "B "] gives " A-B ", which the caller trims. A single part gives an empty string.
    /// </summary>
    private static string GetSystemName(string[] FullSystemName)
    {
        var s = string.Empty;
        for(var i = 1; i < FullSystemName.Length; i++)
            s += FullSystemName[i] + "-";
        s = s.TrimEnd('-');
        return s;
    }

    /// <summary>
    /// The range must have at least five cells, read in order as ATA, interval, installed count,
    /// count required for departure, and remarks. A shorter range throws.
    /// </summary>
    private static MMEL_info GetMELData(IXLRange Range)
    {
        var mmel = new MMEL_info();
        var values = Range.Cells().Select(cell => cell.GetString()).ToList();
        mmel.ATA = values[0];
        mmel.Interval = values[1];
        mmel.CountInstalled = values[2];
        mmel.CountRequiredForDeparture = values[3];
        mmel.Remarks = CreateRemarksNormalRow(values[4]);
        return mmel;
    }

    /// <summary>
    /// Rejoins wrapped remark lines. A line stays on its own line when the previous line ends in
    /// '.' or ':', or when it starts with a digit after leading spaces; otherwise it joins the
    /// previous line with a space. "Item:\nmay be\ninoperative\n1) If" becomes "Item:\nmay be
    /// inoperative\n1) If".
    /// </summary>
    private static string? CreateRemarksNormalRow(string? data_row)
    {
        var value_lines = data_row?.Split('\n');
        // Split always returns at least one element, so this returns early only for null input.
        if(value_lines is not { Length: > 0 }) return data_row;

        var str = string.Empty;
        for(var i = 0; i < value_lines.Length; i++)
        {
            if (i == 0)
            {
                str = value_lines[0];
                continue;
            }
            var data = value_lines[i];
            if (value_lines[i-1].EndsWith(".") || value_lines[i-1].EndsWith(":"))
                str += '\n' + data;
            else
            {
                // The whitespace check must run first, because indexing [0] on a blank line would
                // throw.
                if (data.IsNotNullOrWhiteSpace() && data.TrimStart(' ')[0].IsDigit())
                    str += '\n' + data;
                else 
                    str += ' ' + data;
            }
        }
        return str;
    }

    /// <summary>
    /// Writes the whole list as XML. Failures go to the console and return false, and the caller
    /// ignores that result.
    /// </summary>
    public bool Save(string FileName, IEnumerable<BstoAtaTask_info> tasks, IProgress<(double? Value, string? Category, string? OperationDescription, bool? IsTerminated)>? progress = null)
    {
        try
        {
            progress?.Report((default, "Save tasks", "Save", false));
            XmlSerializer<List<BstoAtaTask_info>>.Serialize(FileName, tasks.ToList());
            return true;
        }
        catch(Exception e)
        {
            Console.WriteLine(e);
            return false;
        }
    }

    /// <summary>
    /// Returns null when the file is missing or deserialization throws, with a notification for the
    /// latter.
    /// </summary>
    public IEnumerable<BstoAtaTask_info>? LoadTasksFromFile(string FileName)
    {
        if(!File.Exists(FileName)) return null;
        try
        {
            XmlSerializer<List<BstoAtaTask_info>>.Deserialize(FileName, out var tasks);
            return tasks;
        }
        catch(Exception e)
        {
            Notifier.Show(e.Message, NotifyType.Error, "Load Task configuration");
        }
        return null;
    }


    /// <summary>
    /// Opens a non-modal window bound to the list instance Tasks holds right now. Assigning a new
    /// list to Tasks later does not change this window's DataContext.
    /// </summary>
    public void OnOpenTaskDataBaseWindow()
    {
        var tasks_window = new TasksDatabaseWindow
        {
            DataContext = Tasks,
            Title = "TASKS"
        };
        tasks_window.Show();
    }
}
