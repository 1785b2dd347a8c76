using System.Linq;

using ReleaseCMS.DEMO.Classes.Tasks;

namespace ReleaseCMS.DEMO.Report;

internal class ReportFaultTask
{
    public string TaskNo { get; set; }

    public string Description { get; set; }

    public Task_Data Data { get; set; }

    private readonly ScheduledMaintenanceData _Task;
    public ReportFaultTask(ScheduledMaintenanceData task)
    {
        _Task = task;

        // Parts are joined with a newline and a space, e.g. "A\n B"; none give an empty string.
        TaskNo = task.NumsFormatedRow;
        Description = task.DescriptionsFormatedRow;

        Data = task.Data;

    }
}
