/*
 * Declares task data operations. It reads BstoAtaTask_info records from a file, synchronously or
 * asynchronously, with optional progress and cancellation, and saves them. It keeps the current
 * list in Tasks with an OnTasksChanged callback, initializes service data and opens a task
 * database window.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ReleaseCMS.DEMO.Classes.Tasks;

#nullable enable

namespace ReleaseCMS.DEMO.Service.Interfaces.Task
{
    public interface ITaskService
    {
        IEnumerable<BstoAtaTask_info> ReadTaskDataBaseFromFileAndSaveAfter(string FilePath, bool GenerateTasks);

        System.Threading.Tasks.Task<IEnumerable<BstoAtaTask_info>> ReadTaskDataBaseFromFileAndSaveAfterAsync(string FilePath, bool GenerateTasks);

        /// <summary>
        /// Progress and cancel are optional; the nullable context enabled above marks progress as
        /// explicitly nullable.
        /// </summary>
        IEnumerable<BstoAtaTask_info> ReadTasksDataBaseFromFile(string path, System.IProgress<(double? Value, string Category, string OperationDescription, bool? IsTerminated)>? progress = null, CancellationToken cancel = default);

        bool Save(string FileName, IEnumerable<BstoAtaTask_info> tasks, System.IProgress<(double? Value, string Category, string OperationDescription, bool? IsTerminated)>? progress = null);

        IEnumerable<BstoAtaTask_info> LoadTasksFromFile(string FileName);

        void InitServiceData();

        List<BstoAtaTask_info> Tasks { get; set; }

        public System.Action OnTasksChanged { get; set; }

        void OnOpenTaskDataBaseWindow();
    }

}
