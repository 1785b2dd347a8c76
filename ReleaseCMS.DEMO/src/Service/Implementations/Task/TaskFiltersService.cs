/*
 * Lists the task filters saved as files in one folder. Each file whose extension matches
 * TaskFilter.FileExtension becomes a TaskFilter built from its FileInfo, and a missing folder
 * gives an empty result.
 */
using System.Collections.Generic;
using System.IO;

using ReleaseCMS.DEMO.Service.Interfaces.Task;
using ReleaseCMS.DEMO.ViewModels.Tasks;

namespace ReleaseCMS.DEMO.Service.Implementations.Task;

public class TaskFiltersService : ITaskFiltersService
{
    /// <summary>
    /// The existence check runs now, but the file listing only runs when the caller iterates. The
    /// extension test is an ordinal, case-sensitive string comparison.
    /// </summary>
    public IEnumerable<TaskFilter> GetKnownTask(string TaskFilterPath) => Directory.Exists(TaskFilterPath)
        ? Directory
            .EnumerateFiles(TaskFilterPath)
            .Select(f => (FilePath: f, File: new FileInfo(f)))
            .Select(f => f.File.Extension != TaskFilter.FileExtension 
                ? null
                : new TaskFilter(f.File.GetFileNameWithoutExtension()))
            .Where(f => f != null)
        : Array.Empty<TaskFilter>();
}
