/*
 * Lists checks loaded from a folder and exposes commands to create, rename, remove, run,
 * configure, view and export them. The constructor stores the faults and script file name, reads
 * known task names from the task filters service, loads the checks from disk and then builds the
 * commands. One modal, bound to NewCheckName, serves both creating and renaming, and IsNameEdit
 * decides which of the two the confirm command does. Both run commands replace one shared
 * cancellation source, so the cancel command reaches only the latest run. Reports go to a
 * user-chosen .xlsx file through TaskReport.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using MathCore.ViewModels;
using Microsoft.Extensions.DependencyInjection;

using Notification.Wpf;
using Ookii.Dialogs.Wpf;

using FendeVel.Utilities.Commands;
using FendeVel.Utilities.WPF.Notifications;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.Checks;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Properties;
using ReleaseCMS.DEMO.Report;
using ReleaseCMS.DEMO.Service.Interfaces.Task;
using ReleaseCMS.DEMO.Views.Checks;

namespace ReleaseCMS.DEMO.ViewModels.Checks
{
    public class ChecksViewModel : ViewModel
    {
        private readonly string _ScriptFileName;
        /// <summary>
        /// OpenChecksWindow searches for an open window by this title, so the value also decides
        /// which window counts as already open.
        /// </summary>
        private string _Title = "CHEKCS";
        private ObservableCollection<CheckViewModel> _Checks;
        private string _NewCheckName;
        private bool _IsModalVisible;
        /// <summary>
        /// Holds a value with Is true only while a rename is in progress, together with the check
        /// being renamed. It is cleared on close and after a successful rename.
        /// </summary>
        private (bool Is, CheckViewModel task)? _IsNameEdit;
        private readonly IEnumerable<string> _KnownTask;
        /// <summary>
        /// Both run commands overwrite this source, so OperationCancellCommand cancels only the
        /// token handed out last.
        /// </summary>
        private CancellationTokenSource _CancelSource;
        private bool _AutoCheckIsWork;

        #region Body

        public ObservableCollection<CheckViewModel> Checks { get => _Checks; set => Set(ref _Checks, value); }

        public string Title { get => _Title; set => Set(ref _Title, value); }

        public string NewCheckName { get => _NewCheckName; set => Set(ref _NewCheckName, value); }

        public bool IsModalVisible { get => _IsModalVisible; set => Set(ref _IsModalVisible, value); }

        public (bool Is, CheckViewModel task)? IsNameEdit { get => _IsNameEdit; set => Set(ref _IsNameEdit, value); }

        private IEnumerable<FaultComplexInfo> Faults { get; }

        #endregion

        #region ctor

        /// <summary>
        /// Loads nothing and creates no commands, so Checks, Faults and every command stay null.
        /// </summary>
        public ChecksViewModel() : base(true)
        {
        }

        public ChecksViewModel(
            IEnumerable<FaultComplexInfo> faults, string ScriptFileName) : base(true)
        {
            _ScriptFileName = ScriptFileName;
            // A null argument becomes an empty array, so the run commands see no faults and warn
            // instead of failing.
            Faults = faults ?? Array.Empty<FaultComplexInfo>();

            // If the service is not registered, the null-conditional chain yields null and known
            // tasks fall back to empty. The Select is lazy, so every check shares this projection.
            _KnownTask = App.Services.GetService<ITaskFiltersService>()
                ?.GetKnownTask(Settings.Default.TaskFiltersDirectoryPath).Select(t => t.Name)
                ?? Enumerable.Empty<string>();


            // Must come after Faults and _KnownTask are set, because each loaded CheckViewModel
            // receives them.
            GetAllChecks();

            OpenModalCommand = new LambdaCommand(OnOpenModalCommandExecuted);

            CloseModalCommand = new LambdaCommand(OnCloseModalExecuted);

            RemoveCheckCommand = new LambdaCommand<CheckViewModel>(OnRemoveCheckCommandExecuted);

            CreateNewCheckCommand = new LambdaCommand<string>(OnCreateNewCheckCommandExecuted, CanCreateNewTaskFilterCommandExecuted);

            StartCheckCommand = new LambdaCommand<CheckViewModel>(OnStartCheckCommandExecuted);

            RenameCheckCommand = new LambdaCommand<CheckViewModel>(OnRenameCheckCommandExecuted);

            StartAutoCheckForAllChecks = new LambdaCommand(OnStartAutoCheckForAllChecksExecuted);

            OpenCheckSettingWindowCommand = new LambdaCommand<CheckViewModel>(OnOpenCheckSettingWindowCommandExecuted);

            OpenCheckResultWindowCommand = new LambdaCommand<CheckViewModel>(OnOpenCheckResultWindowCommandExecuted);

            CreateCheckReportCommand = new LambdaCommand<CheckViewModel>(OnCreateCheckReportCommandExecuted);

            OpenChecksWindowCommand = new LambdaCommand(OnOpenChecksWindowCommandExecuted);

            OperationCancellCommand = new LambdaCommand(OnOperationCancellCommandExecuted);
        }

        #endregion


        public ICommand OperationCancellCommand { get; }
        /// <summary>
        /// Before any run there is no source, and the call does nothing.
        /// </summary>
        private void OnOperationCancellCommandExecuted() => _CancelSource?.Cancel();

        #region OpenModalCommand

        public ICommand OpenModalCommand { get; }

        private void OnOpenModalCommandExecuted() => IsModalVisible = true;

        #endregion

        #region CloseModalCommand

        public ICommand CloseModalCommand { get; }

        private void OnCloseModalExecuted()
        {
            IsModalVisible = false;
            NewCheckName = string.Empty;
            // Clearing the rename state makes the next confirm create a check instead of renaming
            // one.
            IsNameEdit = null;
        }

        #endregion

        #region CreateNewCheckCommand

        public ICommand CreateNewCheckCommand { get; }

        private void OnCreateNewCheckCommandExecuted(string name)
        {
            // Only spaces are trimmed here, not other whitespace. The CanExecute check compares the
            // text trimmed the same way.
            name = name.Trim(' ');
            if (IsNameEdit is { Is: true })
            {
                // When Rename returns false the modal stays open and keeps the typed name, so the
                // user can correct it.
                if (!IsNameEdit.Value.task.Rename(name))
                    return;

                IsModalVisible = false;
                IsNameEdit = null;
                NewCheckName = string.Empty;
            }
            else
            {
                IsModalVisible = false;
                NewCheckName = string.Empty;
                // A new check gets the same faults, script file name and known tasks as the checks
                // loaded from disk.
                var check_model = new CheckViewModel(Faults, _ScriptFileName, name, _KnownTask);
                Checks.Add(check_model);
            }
        }

        /// <summary>
        /// A name is accepted only when it is not blank and no check has the same name once its
        /// spaces are trimmed. The comparison is case-sensitive.
        /// </summary>
        private bool CanCreateNewTaskFilterCommandExecuted(string name) => !name.IsNullOrWhiteSpace() && !Checks.Contains(m=>m.Check.Name == name.Trim(' '));

        #endregion

        #region RemoveCheckCommand

        public ICommand RemoveCheckCommand { get; }

        private void OnRemoveCheckCommandExecuted(CheckViewModel model)
        {
            if (model is null) return;
            // The check is told to remove itself before it leaves the collection.
            model.RemoveCheck();
            Checks.Remove(model);
        }

        #endregion

        #region StartCheckCommand

        public ICommand StartCheckCommand { get; }

        private async void OnStartCheckCommandExecuted(CheckViewModel model)
        {
            // With no faults to check against, the run is not started and only a warning is shown.
            if (Faults is null || !Faults.Any())
            {
                Notifier.Show("No Faults in the file", NotifyType.Warning);
                return;
            }

            // A new source for every run: an earlier run keeps its old token, which this command
            // can no longer cancel.
            _CancelSource = new();
            var cancel = _CancelSource.Token;

            try
            {
                // Cancelling ends the run silently. The auto-run command, by contrast, shows a
                // cancellation notice.
                await model.StartCheck(cancel).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
            }
        }

        #endregion

        #region RenameCheckCommand

        public ICommand RenameCheckCommand { get; }

        private void OnRenameCheckCommandExecuted(CheckViewModel model)
        {
            IsNameEdit = (true, model);
            // The current name is prefilled. CanExecute rejects a name that any check already has,
            // including this one, so the confirm stays disabled until the text is changed.
            NewCheckName = model.Check.Name;
            IsModalVisible = true;
        }

        #endregion

        #region StartAutoCheckForAllChecks

        public ICommand StartAutoCheckForAllChecks { get; }

        private async void OnStartAutoCheckForAllChecksExecuted()
        {
            if (Faults is null || !Faults.Any())
            {
                Notifier.Show("No Faults in the file", NotifyType.Warning);
                return;
            }

            // Stays true for the whole run and is reset in finally, even when the run is
            // cancelled.
            AutoCheckIsWork = true;
            _CancelSource = new();
            var cancel = _CancelSource.Token;

            await TaskEx.YieldAsync();

            try
            {
                // All checks are started together and awaited as one group. The inner catch
                // swallows every exception, including cancellation thrown by the loop or by
                // WhenAll, so this Task.Run normally completes without error.
                await Task.Run(async () =>
                {
                    var tasks = new List<Task>();
                    try
                    {
                        foreach (var check in Checks)
                        {
                            cancel.ThrowIfCancellationRequested();
                            tasks.Add(check.StartCheck(cancel));
                        }

                        await Task.WhenAll(tasks).ConfigureAwait(true);
                    }
                    catch
                    {
                    }
                }, cancel).ConfigureAwait(true);
                // The inner catch hid any cancellation, so the token is checked again here to
                // reach the cancellation branch.
                cancel.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                // Checks that were interrupted could still be marked as running, so their flag is
                // cleared before the notice.
                Checks.Where(c => c.IsProcessStart).ForEach(c => c.IsProcessStart = false);
                Notifier.ShowCancellation();
            }
            finally
            {
                AutoCheckIsWork = false;
            }
        }

        public bool AutoCheckIsWork { get => _AutoCheckIsWork; set => Set(ref _AutoCheckIsWork, value); }

        #endregion

        #region OpenCheckSettingWindowCommand

        public ICommand OpenCheckSettingWindowCommand { get; }

        private static void OnOpenCheckSettingWindowCommandExecuted(CheckViewModel CheckViewModel)
        {
            CheckViewModel.Initialized = false;
            CheckViewModel.OpenCheckSettingWindow();
        }

        #endregion

        #region OpenCheckResultWindowCommand

        public ICommand OpenCheckResultWindowCommand { get; }

        private static void OnOpenCheckResultWindowCommandExecuted(CheckViewModel task)
        {
            // A check with no Tasks opens no window.
            task.Tasks?.OpenFullResultWindowCommand.Execute(null);
        }


        #endregion

        #region OpenChecksWindowCommand

        public ICommand OpenChecksWindowCommand { get; }

        private void OnOpenChecksWindowCommandExecuted()
        {
            // A second window is not opened while one with the same title exists.
            if (WindowCheck.ExistWindowInAppByTitle(Title, true))
                return;

            var window = new ChecksWindow() { DataContext = this };
            // ShowDialog blocks until the window closes, and this view model stays its
            // DataContext.
            _ = window.ShowDialog();
        }

        #endregion

        #region CreateCheckReportCommand

        public ICommand CreateCheckReportCommand { get; }

        private async void OnCreateCheckReportCommandExecuted(CheckViewModel check)
        {
            if (check?.Tasks is null) return;

            var current_date = DateTime.Now;
            // Date and time use the current culture's short formats, which can contain characters
            // such as ':' or '/' that are not allowed in file names. The name is therefore passed
            // through GetValidFileName with '_'.
            var filename = $"Check report {check.Check.Name} {current_date.ToShortDateString()} {current_date.ToShortTimeString()}";
            filename = filename.GetValidFileName('_');

            var dialog = new VistaSaveFileDialog()
            {
                Title = $"Save Check: {check.Check.Name}",
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = filename,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                RestoreDirectory = true,
                DefaultExt = ".xlsx",
                AddExtension = true,
            };

            var result = dialog.ShowDialog();

            // ShowDialog returns a nullable bool, so both false and null (dialog dismissed) end
            // here.
            if (result != true) return;

            await GenerateReport(dialog.FileName, check.Tasks.TaskFilterModels).ConfigureAwait(false);
        }

        public async Task GenerateReport(string FilePath, IEnumerable<ViewModels.Tasks.TaskFilter> tasks)
        {
            var report_template_file = TaskReport.GetCurrentTemlateName();
            // A missing template only raises an error notice, and the export is still attempted.
            if (!File.Exists(report_template_file))
                Notifier.Show("Не найден шаблон отчёта", NotifyType.Error);

            // The export reports success as a bool. Only on success is the saved file offered in a
            // popup, and only when its folder exists.
            var is_ok = await TaskReport.InitMultyExportAsync(FilePath, report_template_file, tasks, _ScriptFileName).ConfigureAwait(true);
            if (is_ok)
            {
                try
                {
                    // Exceptions from building the paths or from showing the popup are caught
                    // below and shown as an error notice.
                    if (new DirectoryInfo(new FileInfo(FilePath).DirectoryName!).Exists)
                    {
                        Notifier.ShowFilePopUpMessage(FilePath);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception error)
                {
                    Notifier.Show("Неизвестная ошибка\n " + error.Message, NotifyType.Error);
                }
            }
            else
            {
                Notifier.Show("Error to save report\r\n" + FilePath, NotifyType.Error);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each .check file in Check.ChecksPath becomes one check, named after the file name without
        /// its extension. The order is whatever the enumeration returns.
        /// </summary>
        private void GetAllChecks()
        {
            // EnumerateFiles throws when the folder does not exist, which makes the constructor
            // fail. The extension test uses ==, so it is case-sensitive: "a.CHECK" is skipped
            // unless FileExtension is spelled exactly that way.
            var checkViewModels = Directory
                .EnumerateFiles(Check.ChecksPath)
                .Where(f => Path.GetExtension(f) == Check.FileExtension)
                .Select(group_name => new CheckViewModel(Faults, _ScriptFileName, new FileInfo(group_name).GetFileNameWithoutExtension(), _KnownTask))
                .ToArray();
            // Replaces the whole collection through Set, so bindings pick up the new list.
            Checks = new(checkViewModels);
        }

        #endregion


    }
}
