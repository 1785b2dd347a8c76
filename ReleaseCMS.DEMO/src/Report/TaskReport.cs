/*
 * Builds Excel reports from ClosedXML.Report templates for task filters. It writes either one task
 * to its own file or many tasks into one workbook with a sheet per task. The public Init methods
 * open a progress notification, pass its IProgress and cancellation token to a private exporter,
 * and dispose it when done. Both exporters call GetReport, which builds a ReportTask model and
 * fills a template chosen by whether the task has faults. Template paths live in application
 * settings: the getters fall back to the bundled folder when the stored file is missing, and the
 * setters save at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ClosedXML.Excel;
using ClosedXML.Report;

using FendeVel.Utilities.WPF.Notifications;

using ReleaseCMS.DEMO.ViewModels.Tasks;

namespace ReleaseCMS.DEMO.Report
{
    public static class TaskReport
    {
        /// <summary>
        /// Folder of bundled templates under the application base directory; every standard and
        /// fallback template path below is built from it.
        /// </summary>
        public static string _StandardTemlatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report", "Templates", "BSTO");

        /// <summary>
        /// The file name comes from a settings value plus .xlsx, whereas GetCurrentTemlateName
        /// falls back to a fixed file name in the same folder.
        /// </summary>
        public static string StandardTemplateFilePath => Path.Combine(_StandardTemlatePath, Properties.Settings.Default.StandardTemlateName + ".xlsx");
        public static string StandardEmptyTemplateFilePath => Path.Combine(_StandardTemlatePath, Properties.Settings.Default.StandardEmptyTemlateName + ".xlsx");

        public static string GetCurrentTemlateName()
        {
            // A blank setting, or a path to a file that does not exist, is replaced in memory by
            // the bundled standard template and that path is returned; the setting changes here
            // but is not saved.
            if (string.IsNullOrWhiteSpace(Properties.Settings.Default.CurrentTaskReportTemplate) || !File.Exists(Properties.Settings.Default.CurrentTaskReportTemplate))
                return Properties.Settings.Default.CurrentTaskReportTemplate = Path.Combine(_StandardTemlatePath, "Standard template.xlsx");
            return Properties.Settings.Default.CurrentTaskReportTemplate;
        }

        public static string GetCurrentEmptyTemlateName()
        {
            // Same fallback for the template used when a task has no faults, resetting to the
            // bundled empty template without saving settings.
            if (!Properties.Settings.Default.CurrentTaskEmptyReportTemplate.IsNotNullOrWhiteSpace() || !File.Exists(Properties.Settings.Default.CurrentTaskEmptyReportTemplate))
                return Properties.Settings.Default.CurrentTaskEmptyReportTemplate = Path.Combine(_StandardTemlatePath, "Standard empty template.xlsx");
            return Properties.Settings.Default.CurrentTaskEmptyReportTemplate;
        }

        public static async Task<bool> InitMultyExportAsync(string OutFileName, string TemplateFilePath, IEnumerable<TaskFilter> tasks, string ScriptFileName, string NotifyArea = null)
        {
            var res = false;
            // The progress notification supplies both the IProgress sink and the Cancel token, and
            // the using block ends it once the export returns.
            using (var progress = Notifier.ShowProgressBar("Please wait...", true, false, NotifyArea ?? ""))
                res = await GetMultyTaskReport(OutFileName, TemplateFilePath, tasks, ScriptFileName, progress, progress.Cancel).ConfigureAwait(true);
            return res;
        }

        private static async Task<bool> GetMultyTaskReport(string FilePath, string TemplateFilePath, IEnumerable<TaskFilter> tasks, string ScriptFileName, IProgress<(double? percent, string state, string op, bool? ind)> Progress, CancellationToken Cancel = default)
        {
            // Yielding first lets the caller regain control before the synchronous workbook work
            // starts.
            await Task.Yield();
            // This check sits outside the try, so a cancellation already requested makes the
            // returned task throw instead of returning false.
            Cancel.ThrowIfCancellationRequested();
            try
            {
                Progress.Report(new(default, "Generate report model", null, true));
                // Materialised once so Length can drive the percentage and the sequence is not
                // enumerated twice.
                var task_filters = tasks as TaskFilter[] ?? tasks.ToArray();
                using (var wb = new XLWorkbook())
                {
                    var counter = 1;
                    foreach (var task in task_filters)
                    {
                        // A single task gets an indeterminate bar with no percent.
                        if (task_filters.Length == 1)
                        {
                            Progress.Report(new(default, "Task: " + task.Name, "Generate task model", true));
                        }
                        else
                        {
                            // The integer percent is reported before each task is generated. With
                            // 3 tasks it goes 1*100/3 = 33, then 66, then 100 while the last task
                            // is still being built.
                            var perc = counter * 100 / task_filters.Length;
                            Progress.Report(new(perc, "Task: " + task.Name, "Generate task model" + $"   {perc}%", true));
                        }
                        counter++;
                        Cancel.ThrowIfCancellationRequested();
                        var template = await GetReport(TemplateFilePath, task, ScriptFileName).ConfigureAwait(true);
                        // GetReport has already shown its own warning; this adds an error naming
                        // the task, and that task gets no sheet in the output.
                        if (template == null)
                        {
                            Notifier.Show(task.Name ?? "", NotifyType.Error, "Error to report task");

                            continue;
                        }
                        else
                        {
                            // Only the first sheet of each generated template is copied, keeping
                            // its name so it can be found again and renamed to the task name.
                            template.Workbook.Worksheet(1).CopyTo(wb, template.Workbook.Worksheet(1).Name);
                            var ws = wb.Worksheets.FirstOrDefault(l => l.Name == template.Workbook.Worksheet(1).Name);
                            if (ws != null)
                            {
                                ws.Name = task.Name;
                                ws.ShowGridLines = template.Workbook.Worksheet(1).ShowGridLines;
                            }
                        }
                    }

                    Cancel.ThrowIfCancellationRequested();
                    Progress.Report(new(default, "Save file", "Save", true));
                    // Saving happens only after all tasks are processed; any exception from
                    // copying, renaming or saving is traced and yields false.
                    wb.SaveAs(FilePath);
                }
            }
            catch (OperationCanceledException)
            {
                Notifier.Show("Операция отменена", NotifyType.Warning, null);
                return false;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Ошибка при экспорте параметров {ex.Message} - {ex}");
                return false;
            }

            return true;
        }

        public static async Task<bool> InitExportAsync(string OutFileName, string TemplateFilePath, TaskFilter task, string ScriptFileName, string NotifyArea = null)
        {
            var res = false;
            using (var progress = Notifier.ShowProgressBar("Please wait...", true, false, NotifyArea ?? ""))
                res = await ExcelExportAsync(OutFileName, TemplateFilePath, task, ScriptFileName, progress, progress.Cancel).ConfigureAwait(true);
            return res;
        }

        private static async Task<bool> ExcelExportAsync(string OutFileName, string TemplateFilePath, TaskFilter task, string ScriptFileName, IProgress<(double? percent, string state, string op, bool? ind)> Progress, CancellationToken Cancel = default)
        {
            await Task.Yield();
            Cancel.ThrowIfCancellationRequested();

            try
            {
                Progress.Report(new(default, "Generate report model", null, true));
                var template = await GetReport(TemplateFilePath, task, ScriptFileName).ConfigureAwait(true);
                // Null means GetReport already notified the user, so only false is returned here.
                if (template == null) return false;
                Progress.Report(new(default, "Save file", null, true));
                Cancel.ThrowIfCancellationRequested();
                template.SaveAs(OutFileName);
            }
            catch (OperationCanceledException)
            {
                Notifier.Show("Операция отменена", NotifyType.Warning, null);
                return false;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Ошибка при экспорте параметров {ex.Message} - {ex}");
                return false;
            }

            return true;
        }

        private static async Task<XLTemplate> GetReport(string TemplateFIlePath, TaskFilter task, string ScriptFileName)
        {
            await Task.Yield();
            XLTemplate template;
            try
            {
                var report_task = new ReportTask(task, ScriptFileName);

                // Tasks with at least one fault use the caller's template; tasks without faults
                // use the current empty template, which itself falls back to the bundled one.
                template = report_task.Faults.Any() ? new(TemplateFIlePath) : new(GetCurrentEmptyTemlateName());
                // The report model is registered as the template variable, and Generate fills the
                // template's placeholders from it.
                template.AddVariable(report_task);
                template.Generate();
            }
            catch (OperationCanceledException)
            {
                Notifier.Show("Операция отменена", NotifyType.Warning, null);
                return null;
            }
            catch (FileNotFoundException)
            {
                Notifier.Show("Не найден шаблон", NotifyType.Warning, null);
                return null;
            }
            catch (IOException)
            {
                Notifier.Show("Файл шаблона занят другим процессом", NotifyType.Warning, null);
                return null;
            }
            catch (Exception ex)
            {
                Notifier.Show($"Ошибка при экспорте параметров {ex.Message} - {ex}", NotifyType.Warning, null);
                return null;
            }

            return template;
        }

        /// <summary>
        /// Resets to the standard template named in settings and persists it at once, unlike the
        /// in-memory fallback in the getters.
        /// </summary>
        public static void DropCurrentTemplate()
        {
            Properties.Settings.Default.CurrentTaskReportTemplate = StandardTemplateFilePath;
            Properties.Settings.Default.Save();
        }

        public static void DropCurrentEmptyTemplate()
        {
            Properties.Settings.Default.CurrentTaskEmptyReportTemplate = StandardEmptyTemplateFilePath;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Stores the path as given without checking that it exists; GetCurrentTemlateName falls
        /// back later if the file is missing.
        /// </summary>
        public static void SetCurrentTemplate(string file_path)
        {
            Properties.Settings.Default.CurrentTaskReportTemplate = file_path;
            Properties.Settings.Default.Save();
        }

        public static void SetCurrentEmptyTemplate(string file_path)
        {
            Properties.Settings.Default.CurrentTaskEmptyReportTemplate = file_path;
            Properties.Settings.Default.Save();
        }
    }
}
