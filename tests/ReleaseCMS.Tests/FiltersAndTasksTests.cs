using System.Reflection;

using BSTO.Domain.Enums;

using ClosedXML.Excel;

using FendeVel.Utilities.Serializer;

using ReleaseCMS.DEMO.Classes.Checks;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Filter;
using ReleaseCMS.DEMO.Classes.Tasks;
using ReleaseCMS.DEMO.Properties;
using ReleaseCMS.DEMO.Service.Implementations.Task;
using ReleaseCMS.DEMO.ViewModels.Filter;

namespace ReleaseCMS.Tests;

/// <summary>
/// The program's (004) filter sets and task database on the paths that run without WPF.
/// The task tests write the task cache, task filters and checks into the folders of the settings
/// (under the test output folder) and remove what they wrote.
/// Runs apart from the other class of the "Program folders" collection, which reads those folders.
/// </summary>
[Collection("Program folders")]
public class FiltersAndTasksTests
{
    private sealed class NoProgress : IProgress<(double?, string, string, bool?)>
    {
        public void Report((double?, string, string, bool?) Value) { }
    }

    /// <summary>Writes a workbook of one sheet: Rows[i] is row 4 + i, from column A</summary>
    private static string WriteWorkbook(string Path, string Sheet, string A1, params object[][] Rows)
    {
        using var book = new XLWorkbook();
        var sheet = book.AddWorksheet(Sheet);
        sheet.Cell(1, 1).Value = A1;
        for (var r = 0; r < Rows.Length; r++)
            for (var c = 0; c < Rows[r].Length; c++)
                sheet.Cell(4 + r, c + 1).Value = XLCellValue.FromObject(Rows[r][c]);
        book.AddWorksheet("Notes").Cell(5, 2).Value = "not read";
        book.SaveAs(Path);
        return Path;
    }

    /// <summary>Runs what an async void command posts at once and keeps what it throws (WPF's dispatcher would end the program).</summary>
    private sealed class AsyncVoidContext : SynchronizationContext
    {
        public readonly List<Exception> Errors = [];
        private readonly TaskCompletionSource _Completed = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public Task Completed => _Completed.Task;
        public override void OperationCompleted() => _Completed.TrySetResult();
        public override void Post(SendOrPostCallback d, object? state)
        {
            var old = Current;
            SetSynchronizationContext(this);
            try { d(state); }
            catch (Exception e) { lock (Errors) Errors.Add(e); }
            finally { SetSynchronizationContext(old); }
        }
    }

    // The filter sheets of an Excel workbook (rows from 5: B any mark, C system, D fault ID,
    // E-O phase flags "x", P troubleshooting text, Q description; a bad fault ID skips the row, the
    // first row with a blank B ends the sheet) are read into filters; a filter set takes them (the
    // synchronisation merges them on WPF's dispatcher; here the set's copy command numbers them),
    // saves them to its file, and the file reads back (as its load reads it before the merge) with
    // the phases it filters on
    [Fact]
    public void An_Excel_filter_workbook_is_read_into_a_filter_set_that_is_saved_and_loaded()
    {
        var folder = ContainerFixture.NewFolder();
        var workbook = WriteWorkbook(Path.Combine(folder, "filters.xlsx"), "HYD filters", "Filters", [],
            ["", "1", "HYD CENTRAL", 112, "", "", "", "", "", "", "", "", "", "", "x", "HYD system 1 pressure low", "after gate arrival"],
            ["", "2", "CPCS", 7, "", "Х", "", "", "", "X"],
            ["", "3", "BLEED", "fifteen"],
            ["", "", "AFC MAIN", 112]);

        var read = new FilterExcelDocumentReader().Read(workbook, new NoProgress());
        File.Delete(Path.Combine(AppContext.BaseDirectory, "LogFilterSynchronizer.txt"));

        var (sheet, filters) = Assert.Single(read);
        Assert.Equal("HYD filters", sheet);
        var set = new FilterConfigurationWindowViewModel(Path.Combine(folder, "HYD.filter"));
        foreach (var filter in filters) set.CopyFilterCommand.Execute(filter);
        set.LocalSaveFilterCommand.Execute(set.Filters);

        XmlSerializer<FilterConfigurationWindowViewModel>.Deserialize(set.FiltersFilePath, out var loaded);
        Assert.Equal([
                (1, "HYD CENTRAL", 112, "1+5\"", "GateDeparture", "HYD system 1 pressure low"),
                (2, "CPCS", 7, "2, 6", "TaxiOut, Cruise", "")],
            loaded.Filters.Select(f => (f.FilterID, f.MSName, f.FaultID ?? -1, f.FlightPhase.GetActivePhases(), string.Join(", ", f.FlightPhase.PhasesFilter), f.TroubleShutingText)));
    }

    // A copy is edited apart from its source; the search finds filters by the phases they hold;
    // delete removes the filter of the given ID
    // A workbook that cannot be read is reported, and the synchronisation ends without an exception
    [Fact]
    public async Task A_synchronisation_from_a_file_that_is_no_workbook_is_reported_not_thrown()
    {
        var folder = ContainerFixture.NewFolder();
        var file = Path.Combine(folder, "filters.xlsx");
        File.WriteAllText(file, "not a workbook");
        var set = new FilterConfigurationWindowViewModel(Path.Combine(folder, "set.filter"));
        var context = new AsyncVoidContext();

        SynchronizationContext.SetSynchronizationContext(context);
        try { set.SynchronizeFilterFromExcellCommand.Execute(file); }
        finally { SynchronizationContext.SetSynchronizationContext(null); }
        await context.Completed.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Empty(context.Errors);
    }

    [Fact]
    public void A_copied_filter_has_its_own_phases_the_search_finds_phases_and_delete_takes_the_ID()
    {
        var set = new FilterConfigurationWindowViewModel(Path.Combine(ContainerFixture.NewFolder(), "set.filter"));
        set.AddNewEmptyFilterCommand.Execute(null);
        var source = set.Filters[0];
        source.FlightPhase.Cruise = true;
        set.CopyFilterCommand.Execute(source);
        var copy = set.Filters[1];

        copy.FlightPhase.Cruise = false;
        copy.FlightPhase.TaxiIn = true;
        Assert.Equal([FlightPhaseEnum.Cruise], source.FlightPhase.PhasesFilter);

        set.FindByFlightPhase = true;
        set.FindString = "9";
        Assert.Equal([copy], set.FiltredList);

        set.FindString = "";
        set.DeleteFilterCommand.Execute(1);
        Assert.Equal([copy], set.Filters);
    }

    /// <summary>The task filters and checks the task import wrote for the ATA chapter, read back</summary>
    private static (string[] Filters, Check Check) GeneratedFor(string Ata)
    {
        var filters = Directory.GetFiles(Settings.Default.TaskFiltersDirectoryPath, $"{Ata} - *.TaskFilter");
        XmlSerializer<Check>.Deserialize(Path.Combine(Settings.Default.ChecksDirectoryPath, $"ATA {Ata}.check"), out var check);
        return (filters, check);
    }

    private static void RemoveGenerated(params string[] Atas)
    {
        File.Delete(Settings.Default.TasksDataFilePath);
        if (!Directory.Exists(Settings.Default.TaskFiltersDirectoryPath) || !Directory.Exists(Settings.Default.ChecksDirectoryPath)) return;
        foreach (var ata in Atas)
        {
            foreach (var file in Directory.GetFiles(Settings.Default.TaskFiltersDirectoryPath, $"{ata} - *.TaskFilter")) File.Delete(file);
            File.Delete(Path.Combine(Settings.Default.ChecksDirectoryPath, $"ATA {ata}.check"));
        }
    }

    // Sheets "ATA <n>" of the task workbook (A1 "<x> - <system>", rows from 4: D task numbers
    // and E descriptions one a line, F fault ID, G text, H sources, J-N EASA MMEL, AK interactive
    // test) give one record a source; the tasks are cached, and each task number gives a task
    // filter of its records' faults, each ATA chapter a check of its task filters
    [Fact]
    public async Task The_task_workbook_is_imported_cached_and_gives_task_filters_and_checks()
    {
        var workbook = WriteWorkbook(Path.Combine(ContainerFixture.NewFolder(), "tasks.xlsx"), "ATA 36", "ATA 36 - Pneumatic - Bleed air",
            ["", "", "", "36-11-00-710-801\n36-11-00-210-801", "Test of the bleed valve\nInspection of the duct", 15, "Bleed valve 1 failed closed",
                "BLEED, BLEED 2", "36-11", "36-11-01", "C", "2", "1", "May be inoperative"],
            ["", "", "", "36-11-00-710-801", "Test of the bleed valve", "", "", "BLEED"]);
        using (var book = new XLWorkbook(workbook))
        {
            book.Worksheet("ATA 36").Cell("AK4").Value = "yes";
            book.Save();
        }

        try
        {
            var tasks = (await new TaskService().ReadTaskDataBaseFromFileAndSaveAfterAsync(workbook, true))!.ToArray();

            var ata = Assert.Single(tasks);
            Assert.Equal(("36", "Pneumatic - Bleed air"), (ata.ATA, ata.SystemName));
            Assert.Equal([
                    (15, "BLEED", "36-11-00-710-801|36-11-00-210-801", "Test of the bleed valve|Inspection of the duct", "36-11-01", true),
                    (15, "BLEED 2", "36-11-00-710-801|36-11-00-210-801", "Test of the bleed valve|Inspection of the duct", "36-11-01", true),
                    (0, "BLEED", "36-11-00-710-801", "Test of the bleed valve", "", false)],
                ata.Tasks.Select(t => (t.FaultID, t.Data.Cms.Source, string.Join('|', t.TaskNo), string.Join('|', t.TaskDescription),
                    t.Data.Mmel.EASA_MMEL.ATA, t.Data.InteractiveTest)));
            Assert.Equal(3, new TaskService().LoadTasksFromFile(Settings.Default.TasksDataFilePath)!.Single().Tasks.Length);

            var (filters, check) = GeneratedFor("36");
            Assert.Equal(["36 - 36-11-00-210-801", "36 - 36-11-00-710-801"], filters.Select(Path.GetFileNameWithoutExtension).Order());
            Assert.Equal(["36 - 36-11-00-710-801", "36 - 36-11-00-210-801"], check.TaskNames);
            XmlSerializer<FilterConfigurationWindowViewModel>.Deserialize(filters.Single(f => f.Contains("710")), out var filter);
            Assert.Equal([(1, "BLEED", 15), (2, "BLEED 2", 15), (3, "BLEED", 0)],
                filter.Filters.Select(f => (f.FilterID, f.MSName, f.FaultID ?? -1)));
        }
        finally
        {
            RemoveGenerated("36");
        }
    }

    // Read again with the cache deleted, a task filter holds its workbook filters once
    [Fact]
    public async Task A_task_workbook_read_again_gives_each_task_filter_its_filters_once()
    {
        var workbook = WriteWorkbook(Path.Combine(ContainerFixture.NewFolder(), "tasks.xlsx"), "ATA 32", "ATA 32 - Landing gear",
            ["", "", "", "32-41-00-710-801", "Test of the brakes", 3, "", "BSCU"],
            ["", "", "", "32-41-00-710-801", "Test of the brakes", 4, "", "BSCU"]);
        try
        {
            await new TaskService().ReadTaskDataBaseFromFileAndSaveAfterAsync(workbook, true);
            File.Delete(Settings.Default.TasksDataFilePath);
            await new TaskService().ReadTaskDataBaseFromFileAndSaveAfterAsync(workbook, true);

            XmlSerializer<FilterConfigurationWindowViewModel>.Deserialize(Assert.Single(GeneratedFor("32").Filters), out var filter);
            Assert.Equal([(1, 3), (2, 4)], filter.Filters.Select(f => (f.FilterID, f.FaultID ?? -1)));
        }
        finally
        {
            RemoveGenerated("32");
        }
    }

    // A task workbook that is not there gives no tasks, and no task filters are made of none
    [Fact]
    public async Task Without_a_task_workbook_the_import_gives_no_tasks_and_does_not_fail()
    {
        var missing = Path.Combine(ContainerFixture.NewFolder(), "TasksDatabase.xlsx");

        Assert.Null(await new TaskService().ReadTaskDataBaseFromFileAndSaveAfterAsync(missing, true));
    }

    // At start: with no cache, the program reads the shipped demo task database, writes the
    // cache, the task filters and checks; a fault takes the tasks of its fault ID and system
    [Fact]
    public async Task At_start_the_demo_task_database_is_read_and_the_faults_take_their_tasks()
    {
        RemoveGenerated("29", "21");
        var service = new TaskService();
        var loaded = new TaskCompletionSource();
        service.OnTasksChanged = () => loaded.TrySetResult();
        try
        {
            service.InitServiceData();
            await loaded.Task.WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(["29", "21"], service.Tasks.Select(t => t.ATA));
            Assert.True(File.Exists(Settings.Default.TasksDataFilePath));
            Assert.Equal(["29 - 29-11-00-710-801", "29 - 29-12-00-210-801"], GeneratedFor("29").Check.TaskNames);
            Assert.Equal(["21 - 21-31-00-710-801"], GeneratedFor("21").Check.TaskNames);

            var (_, _, faults, _) = await ProgramFixture.ReadAcarsDump();
            var set_tasks = typeof(FaultComplexInfo).GetMethod("SetTasks", BindingFlags.NonPublic | BindingFlags.Instance)!;
            foreach (var fault in faults) await (Task)set_tasks.Invoke(fault, [service.Tasks])!;
            Assert.Equal([
                    ("HYD CENTRAL", "29-11-00-710-801|29-12-00-210-801"),
                    ("{MsID:6553(id:999|#:1)}", ""),
                    ("CPCS", "21-31-00-710-801")],
                faults.Select(f => (f.Fault.MSName, string.Join('|', f.Tasks.SelectMany(t => t.TaskNo)))));
        }
        finally
        {
            RemoveGenerated("29", "21");
        }
    }
}
