/*
 * Turns per-ATA scheduled maintenance records into saved task filters, and those filters into
 * saved checks. GenerateTasksFilters uses SortData to split each ATA's records into groups by task
 * number. It saves one TaskFilter per nonempty group, named "ATA - TaskNo", and returns them.
 * GenerateChecksFilters groups those filters by the ATA part of their names and saves one Check
 * per ATA. Both report progress and stop on cancellation between items, and each result is saved
 * as it is made, so a cancelled run keeps the ones already saved.
 */
using MathCore;

using ReleaseCMS.DEMO.Classes.Checks;
using ReleaseCMS.DEMO.Classes.Tasks;
using ReleaseCMS.DEMO.ViewModels.Filter;
using ReleaseCMS.DEMO.ViewModels.Tasks;

using FendeVel.Utilities;

using System.Text.Json;
using System.Windows;

namespace ReleaseCMS.DEMO.Service.Implementations.Task;

public static class TaskExtensions
{
    /// <summary>
    /// Keys each distinct task number of the record to the record itself. A repeated number keeps
    /// its first entry, and a record with no numbers gives an empty dictionary.
    /// </summary>
    public static Dictionary<string, ScheduledMaintenanceData> TakeData(this ScheduledMaintenanceData task)
    {
        Dictionary<string, ScheduledMaintenanceData> Result = new();
        foreach (var TaskNo in task.TaskNo)
        {
            if (Result.ContainsKey(TaskNo))
                continue;

            Result.Add(TaskNo, task);
        }

        return Result;
    }

    public static IEnumerable<TaskFilter> GenerateTasksFilters(this IEnumerable<BstoAtaTask_info> all_tasks, IProgress<(double? Перцент, string Статус, string Операция, bool? ВходВЦикл)> progress = null, CancellationToken cancel = default)
    {
        List<TaskFilter> Result = new();

        var ready_counter = 1;
        // The input is read once into an array, so the count used for the percentage matches the
        // items iterated.
        var array = all_tasks.ToArray();
        var total = array.Length;
        foreach (var task in array)
        {
            var sorted = task.Tasks.SortData();
            cancel.ThrowIfCancellationRequested();

            // Integer percent of ATA entries started, e.g. the 3rd of 8 gives 300 / 8 = 37. The
            // loop never runs on empty input, so total is never zero here.
            var perc = ready_counter++ * 100 / total;
            progress?.Report((perc, default, $"Task for ATA {task.ATA}", true));

            foreach (var group in sorted)
            {
                // The "NA" group is there even with no record: a filter without filters would pass every fault.
                if (group.Tasks.Count == 0) continue;
                cancel.ThrowIfCancellationRequested();
                progress?.Report((default, $"Task {group.TaskNo}", default, true));

                var name = $"{task.ATA} - {group.TaskNo}";
                // The workbook's filters replace those of the old file, which the constructor would load.
                var old_file = Path.Combine(TaskFilter.TaskFiltersStandardPath, name + TaskFilter.FileExtension);
                if (File.Exists(old_file)) File.Delete(old_file);
                var taskFilter = new TaskFilter(name);
                // Filter IDs restart at 1 for each group.
                var i = 1;
                foreach (var filter in group.Tasks)
                {
                    cancel.ThrowIfCancellationRequested();

                    taskFilter.Filter.Filters.Add(new FilterConfigurationModel
                    {
                        FaultID = filter.Data.Cms.FaultID,
                        MSName = filter.Data.Cms.Source,
                        FilterID = i++
                    });
                }
                Result.Add(taskFilter);
                taskFilter.SaveTaskFile();
            }
        }

        return Result;
    }

    /// <summary>
    /// Groups records by task number, in order of first appearance after the leading "NA" group.
    /// Records with no number go to "NA", and records whose numbers are all equal join one group. A
    /// record with different numbers is added once to each of its groups, e.g. {"A","B","A"} puts
    /// it in A and B.
    /// </summary>
    public static IEnumerable<GroupAtaTaskData> SortData(this IEnumerable<ScheduledMaintenanceData> Tasks)
    {
        var sorted = new List<GroupAtaTaskData>
        {
            new("NA")
        };


        foreach (var item in Tasks)
        {
            if (item.TaskNo.Length == 0)
            {
                sorted.FirstOrDefault(d => d.TaskNo == "NA")?.Tasks.Add(item);
            }
            else if (item.TaskNo.TasksHaveIdenticalNumbers())
            {
                var number = item.TaskNo[0];
                var temp = sorted.FirstOrDefault(d => d.TaskNo == number);
                if (temp is null)
                    sorted.Add(new(number, item));
                else
                    temp.Tasks.Add(item);
            }
            else
            {
                foreach (var (number, task) in item.TakeData())
                {
                    var temp = sorted.FirstOrDefault(d => d.TaskNo == number);
                    if (temp is null)
                        sorted.Add(new(number, task));
                    else
                        temp.Tasks.Add(item);
                }
            }
        }

        return sorted;
    }

    /// <summary>
    /// Needs at least one element, which SortData ensures by handling empty arrays first. A single
    /// number counts as identical.
    /// </summary>
    private static bool TasksHaveIdenticalNumbers(this string[] Numbers)
    {
        var firstNumber = Numbers[0];
        for (var i = 1; i < Numbers.Length; i++)
        {
            if (firstNumber != Numbers[i])
                return false;
        }
        return true;
    }

    public static IEnumerable<Check> GenerateChecksFilters(this IEnumerable<TaskFilter> tasks, IProgress<(double? Перцент, string Статус, string Операция, bool? ВходВЦикл)> progress = null, CancellationToken cancel = default)
    {
        cancel.ThrowIfCancellationRequested();
        progress?.Report((default, "Sorting tasks", $"Generate Checks", true));

        // The key is the name's text before its first hyphen, trimmed of spaces, which recovers
        // the ATA from "ATA - TaskNo" names, e.g. "21 - 05" gives "21".
        var grouped = tasks.GroupBy(k => k.Name.Split('-')[0].Trim(' '));

        var results = new List<Check>();
        foreach (var group in grouped)
        {
            cancel.ThrowIfCancellationRequested();
            progress?.Report((default, $"Check for ATA {group.Key}", default, true));

            var check = new Check
            {
                Name = $"ATA {group.Key}"
            };

            var items = group.Select(t => t.Name);
            check.TaskNames.AddRange(items);
            check.Save();

            results.Add(check);
        }
        return results;
    }
}
