/*
 * Contract returning TaskFilter items read from a given task filter path.
 */
using System.Collections.Generic;

using ReleaseCMS.DEMO.ViewModels.Tasks;

namespace ReleaseCMS.DEMO.Service.Interfaces.Task
{
    public interface ITaskFiltersService
    {
        IEnumerable<TaskFilter> GetKnownTask(string TaskFilterPath);
    }

}
