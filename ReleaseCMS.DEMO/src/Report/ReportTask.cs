/*
 * Builds the top-level report object for one task: its name, the generation date and time, the
 * script file name, the description, and report views of its active filters and filtered faults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ReleaseCMS.DEMO.ViewModels.Tasks;

namespace ReleaseCMS.DEMO.Report;

internal class ReportTask
{
    private readonly TaskFilter _Task;

    public string Name { get; set; }

    public string Date { get; set; }

    public string Time { get; set; }

    public string ScriptFileName { get; set; }

    public string Description { get; set; }

    public ReportTask(TaskFilter task, string ScriptFileName)
    {
        this.ScriptFileName = ScriptFileName;
        Description = task.Filter.Description ?? string.Empty;
        _Task = task;
        Generate();
    }

    /// <summary>Фильтры неисправностей</summary>
    public IEnumerable<ReportFilter> Filters { get; set; }

    /// <summary>Неисправности</summary>
    public IEnumerable<ReportFault> Faults { get; set; }

    private void Generate()
    {
        Name = _Task.Name;
        // Date and Time record when the report object was created, not any fault time.
        Date = DateTime.Now.ToShortDateString();
        Time = DateTime.Now.ToShortTimeString();

        // Only filters whose FilterStatus is true are kept. Both Select calls are deferred, so
        // every enumeration of Filters or Faults builds new report objects.
        Filters = _Task.Filter.Filters.Where(f => f.FilterStatus).Select(f => new ReportFilter(f));
        Faults = _Task.FiltredFaults.Select(f => new ReportFault(f));
    }
}
