/*
 * View model for a window that lists task filters, loaded as files from the standard task filter
 * folder, and runs them against a set of faults supplied by the caller. When a check name is
 * given, only filters whose file names appear in the supplied task names are loaded; otherwise
 * every filter file in the folder is loaded. One modal serves both creating and renaming a filter:
 * the IsNameEdit pair decides which of the two the create command does. Filters run one at a time
 * or all together through CheckAll, which shares a cancellation source with the cancel command and
 * raises the AutoCheckIsWork flag while it runs. Results can be merged across filters into one
 * fault window or exported per filter to an Excel report.
 */
#nullable enable

using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using FendeVel.Utilities.Commands;
using FendeVel.Utilities.WPF.Notifications;
using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Checks;
using Microsoft.Win32;
using ReleaseCMS.DEMO.Views.Tasks.Filters;
using System;
using ReleaseCMS.DEMO.ViewModels.Faults;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using ReleaseCMS.DEMO.Views.Tasks;
using ReleaseCMS.DEMO.Report;
using Ookii.Dialogs.Wpf;

namespace ReleaseCMS.DEMO.ViewModels.Tasks;

public class TaskFiltersViewModel : MathCore.ViewModels.ViewModel
{
    private string? _CheckName;
    public string? CheckName { get => _CheckName; set => Set(ref _CheckName, value); }

    private readonly string _ScriptFileName;

    /// <summary>
    /// Replaced on every run started by the auto-check command, so the cancel command only reaches
    /// the most recent run, and only when that run did not get its own token as the command
    /// parameter.
    /// </summary>
    private CancellationTokenSource? _CancelSource;

    public IEnumerable<FaultComplexInfo>? Faults { get; }

    private IEnumerable<string>? TaskNames { get; }

    /// <summary>
    /// Leaves Faults and TaskNames null, loads no filters and assigns no commands, so every command
    /// property stays null on an instance built this way.
    /// </summary>
    public TaskFiltersViewModel() : base(true)
    {
        _ScriptFileName = string.Empty;
        _TaskFilterModels = new();
        _Title = string.Empty;
        _NewTaskFilterName = string.Empty;
    }

    public TaskFiltersViewModel(IEnumerable<FaultComplexInfo> faults, string ScriptFileName, string? CheckName = null, IEnumerable<string>? Task_names = null) : base(true)
    {
        _ScriptFileName = ScriptFileName;
        Faults = faults;
        this.CheckName = CheckName;
        TaskNames = Task_names;
        _TaskFilterModels = new();
        _Title = string.Empty;
        _NewTaskFilterName = string.Empty;
        // For example, a check name of "C1" gives the title "Task filters window C1".
        // OpenTaskFiltersWindow looks up this exact title to avoid opening a second window.
        Title = CheckName.IsNullOrWhiteSpace() ? "Task filters window" : "Task filters window " + CheckName;
        // Must run after CheckName and TaskNames are assigned, because it uses them to choose
        // which filter files to load.
        InitTaskFilter();

        OpenModalCommand = new LambdaCommand(OnOpenModalCommandExecuted);
        CloseModalCommand = new LambdaCommand(OnCloseModalExecuted);
        RemoveTaskFilterCommand = new LambdaCommand<TaskFilter>(OnRemoveTaskFilterCommandExecuted);
        CreateNewTaskFilterCommand = new LambdaCommand<string>(OnCreateNewTaskFilterCommandExecuted, CanCreateNewTaskFilterCommandExecuted);
        StartTaskFilterCommand = new LambdaCommand<TaskFilter>(OnStartTaskFilterCommandExecuted);
        RenameTaskFilterCommand = new LambdaCommand<TaskFilter>(OnRenameTaskFilterCommandExecuted);
        StartAutoCheckForAllTasks = new LambdaCommand<object>(OnStartAutoCheckForAllTasksExecuted);
        OpenTaskResultWindowCommand = new LambdaCommand<TaskFilter>(OnOpenTaskResultWindowCommandExecuted);
        CreateTaskReportCommand = new LambdaCommand<TaskFilter>(OnCreateTaskReportCommandExecuted);
        OpenFullResultWindowCommand = new LambdaCommand(OnOpenFullResultWindowCommandExecuted);
        OperationCancellCommand = new LambdaCommand(OnOperationCancellCommandExecuted);
        OpenTaskFilterVindowCommand = new LambdaCommand<TaskFilter>(OnOpenTaskFilterVindowCommandExecuted);

        // Subscribes only to the filters loaded above. Each change in one of them is re-raised as
        // a change of TaskFilterModels.
        foreach (var filter in TaskFilterModels)
            filter.PropertyChanged += OnTaskFilterPropertyChanged;
    }

    #region TaskFilterModels : ObservableCollection<TaskFilter> - Список фильтров Task

    private ObservableCollection<TaskFilter> _TaskFilterModels;
    /// <summary>Список фильтров Task</summary>
    public ObservableCollection<TaskFilter> TaskFilterModels { get => _TaskFilterModels; set => Set(ref _TaskFilterModels, value); }

    #endregion

    private string _Title;
    public string Title { get => _Title; set => Set(ref _Title, value); }

    #region NewTaskFilterName : string? - Имя нового создаваемого TaskFilter'а

    private string? _NewTaskFilterName;
    /// <summary>Имя нового создаваемого TaskFilter'а</summary>
    public string? NewTaskFilterName { get => _NewTaskFilterName; set => Set(ref _NewTaskFilterName, value); }

    #endregion

    #region IsModalVisible : bool - Видимость модали выбора имени TaskFilter'а

    private bool _IsModalVisible;
    /// <summary>Видимость модали выбора имени TaskFilter'а</summary>
    public bool IsModalVisible { get => _IsModalVisible; set => Set(ref _IsModalVisible, value); }

    #endregion

    #region IsNameEdit : (bool Is, TaskFilter? Task)? - Параметры переименования TaskFilter'а

    /// <summary>
    /// When Is is true, the create command renames Task instead of creating a new filter. Null or
    /// default means create mode.
    /// </summary>
    private (bool Is, TaskFilter? Task)? _IsNameEdit;
    /// <summary>Параметры переименования TaskFilter'а</summary>
    public (bool Is, TaskFilter? Task)? IsNameEdit { get => _IsNameEdit; set => Set(ref _IsNameEdit, value); }

    #endregion

    #region OpenTaskFilterVindowCommand : ICommand - Команда открытия окна настройки TaskFilter'а

    /// <summary>Команда открытия окна настройки TaskFilter'а</summary>
    public ICommand OpenTaskFilterVindowCommand { get; }

    /// <summary>Метод выполнения команды открытия окна настройки TaskFilter'а</summary>
    /// <param name="task">Обьект TaskFilter</param>
    private void OnOpenTaskFilterVindowCommandExecuted(TaskFilter task)
    {
        OnPropertyChanged("Filters");

        // The window title is built from the filter's file name without extension, and the
        // duplicate-window check uses that same title.
        FileInfo fileInfo = new(task.Filter.FiltersFilePath);
        var windowTitle = "Filter " + fileInfo.GetFileNameWithoutExtension();

        // If a window with this title is already open, no second editor is created for the same
        // filter.
        if (WindowCheck.ExistWindowInAppByTitle(windowTitle, true))
            return;

        TaskFilterWindow filterWindow = new()
        {
            DataContext = task.Filter,
            Title = windowTitle
        };

        filterWindow.Show();
    }

    #endregion

    #region OpenModalCommand : ICommand - Открыть модаль

    /// <summary>Открыть модаль</summary>
    public ICommand OpenModalCommand { get; }

    /// <summary>Открытие модали</summary>
    private void OnOpenModalCommandExecuted() => IsModalVisible = true;

    #endregion

    #region CloseModalCommand : ICommand - Закрыть модаль

    public ICommand CloseModalCommand { get; }

    /// <summary>
    /// Also clears IsNameEdit, so a cancelled rename doesn't make the next use of the modal act as
    /// a rename.
    /// </summary>
    private void OnCloseModalExecuted()
    {
        IsModalVisible = false;
        NewTaskFilterName = string.Empty;
        IsNameEdit = default;
    }

    #endregion

    #region CreateNewTaskFilterCommand : ICommand<string> - Создать новый TaskFilter

    /// <summary>Создать новый TaskFilter</summary>
    public ICommand CreateNewTaskFilterCommand { get; }

    /// <summary>Метод выполнения команды "Создать новый TaskFilter"</summary>
    /// <param name="name">Имя создаваемого TaskFilter'а</param>
    private void OnCreateNewTaskFilterCommandExecuted(string name)
    {
        // Only spaces are trimmed, not tabs. The CanExecute test compares the text trimmed the same
        // way.
        name = name.Trim(' '); // Отрезаем пробелы в начале и в конце имени
        (bool Is, TaskFilter? Task)? par = IsNameEdit;
        // Rename mode was set up by the rename command. The modal stays open if Rename returns
        // false, so the user can change the name and try again.
        if (par is { Is: true })
        {
            // Taken before Rename because the filter's Name changes afterwards, and checks that
            // refer to the filter still store the old name.
            var oldName = par.Value.Task!.Name;

            if (!par.Value.Task.Rename(name))
                return;  // Если переименование не состоялось, выходим

            IsModalVisible = false;
            IsNameEdit = null;
            NewTaskFilterName = string.Empty;

            // Runs only after a successful rename, so checks that refer to the old name are
            // updated to the new one.
            Check.RenameTaskInCheck(oldName, name);

            return;
        }

        // Закрываем модаль
        IsModalVisible = false;
        NewTaskFilterName = string.Empty;

        // The new filter is saved to its file before it joins the list, so the list doesn't show a
        // filter that has no file.
        TaskFilter task = new(name);
        task.SaveTaskFile();
        TaskFilterModels.Add(task);
    }

    /// <summary>Проверка возможности выполнения команды "Создать новый TaskFilter"</summary>
    /// <param name="name">Имя создаваемого TaskFilter'а</param>
    private bool CanCreateNewTaskFilterCommandExecuted(string name) => !string.IsNullOrWhiteSpace(name)
         && !TaskFilterModels.Contains(m => m.Name == name.Trim(' '));

    #endregion

    #region RemoveTaskFilterCommand : ICommand<TaskFilter> - Удалить TaskFilter

    /// <summary>Удалить TaskFilter</summary>
    public ICommand RemoveTaskFilterCommand { get; }

    /// <summary>Метод выполнения команды "Удалить TaskFilter"</summary>
    /// <param name="task">Удалить выбранный TaskFilter</param>
    private void OnRemoveTaskFilterCommandExecuted(TaskFilter task)
    {
        // Returns without doing anything when the command parameter is null.
        if (task is null) return;
        //Отменяем удаление, если TaskFilter в активном состояниии
        if (WindowCheck.ExistWindowInAppByTitle("Filter " + task.Name, true))
        {
            // A filter whose editor window is open can't be removed. The user is asked to close
            // that window first.
            Notifier.Show("Task in Edit mode,\nplease close window " + task.Name, NotifyType.Warning, "Close window", TimeSpan.FromSeconds(10), trimType: Notification.Wpf.NotificationTextTrimType.AttachIfMoreRows);
            return;
        }

        // Collected into an array so the same checks are used when the confirmation callback runs
        // later.
        var checks = Check.CheckContainsTask(task.Name).ToArray();
        if (checks.Length != 0)
        {
            // Deletion waits for the Ok button. On Ok, the filter is deleted and its name is
            // removed from each check that still lists it, and each changed check is saved. Cancel
            // leaves the filter and the checks unchanged.
            Notifier.ShowButtonWindow("Данный Task используется в некоторых Check", "Удалить?", (s, e) =>
                {
                    DeleteTask(task);
                    foreach (var check in checks)
                        if (check.TaskNames.Contains(task.Name))
                        {
                            check.TaskNames.Remove(task.Name);
                            check.Save();
                        }
                }, "Ok",
                (_, _) => { }, "Cancel");
            return;
        }
        DeleteTask(task);
    }

    private void DeleteTask(TaskFilter task)
    {
        // The file is deleted first, then the filter is taken out of the list.
        task.DeleteFilterFile();
        TaskFilterModels.Remove(task);
    }

    #endregion

    #region StartTaskFilterCommand : ICommand - Запустить TaskFilter

    /// <summary>Запустить TaskFilter</summary>
    public ICommand StartTaskFilterCommand { get; }

    /// <summary>Метод выполнения команды "Запустить TaskFilter"</summary>
    private async void OnStartTaskFilterCommandExecuted(TaskFilter p)
    {
        //Отменяем, если TaskFilter в активном состояниии
        if (WindowCheck.ExistWindowInAppByTitle("Filter " + p.Name, true))
        {
            Notifier.Show("Task in Edit mode,\nplease close window " + p.Name, NotifyType.Warning, "Close window", TimeSpan.FromSeconds(10), trimType: Notification.Wpf.NotificationTextTrimType.AttachIfMoreRows);
            return;
        }

        // Without faults there is nothing to filter, so a warning is shown and the filter is not
        // started.
        if (Faults is null || !Faults.Any())
        {
            Notifier.Show("No Faults in the file", NotifyType.Warning);
            return;
        }

        // Filters that are already initialized are not started again.
        if (!p.Initialized)
            await p.EnableFilter(Faults);
    }

    #endregion

    #region RenameTaskFilterCommand : ICommand - Переименовать TaskFilter

    /// <summary>Переименовать TaskFilter</summary>
    public ICommand RenameTaskFilterCommand { get; }

    private void OnRenameTaskFilterCommandExecuted(TaskFilter p)
    {
        //Отменяем, если TaskFilter в активном состояниии
        if (WindowCheck.ExistWindowInAppByTitle("Filter " + p.Name, true))
        {
            Notifier.Show("Task in Edit mode,\nplease close window " + p.Name, NotifyType.Warning, "Close window", TimeSpan.FromSeconds(10), trimType: Notification.Wpf.NotificationTextTrimType.AttachIfMoreRows);
            return;
        }

        // Puts the modal into rename mode and fills it with the current name, so the create
        // command will rename p instead of creating a new filter.
        IsNameEdit = (true, p);
        NewTaskFilterName = p.Name;
        IsModalVisible = true;
    }

    #endregion

    #region StartAutoCheckForAllTasks : ICommand - запуск автопроверки во всех открытых Task'ах

    /// <summary>запуск автопроверки во всех открытых Task'ах</summary>
    public ICommand StartAutoCheckForAllTasks { get; }

    /// <summary>Проверка всех Task'ов, включенных в Check</summary>
    private async void OnStartAutoCheckForAllTasksExecuted(object? param)
    {
        if (Faults is null || !Faults.Any())
        {
            Notifier.Show("No Faults in the file", NotifyType.Warning);
            return;
        }

        _CancelSource = new();
        // A non-default CancellationToken passed as the command parameter takes priority.
        // Otherwise the fresh source's token is used, so the cancel command can stop this run.
        var cancel = param is CancellationToken c && c != default ? c : _CancelSource.Token;
        await CheckAll(cancel, true);
    }

    /// <summary>Проверка всех Task'ов, включенных в Check</summary>
    /// <param name="cancel">Параметр отмены операции</param>
    /// <param name="NotifiWhenCancel">Параметр уведомления при отмене операции</param>
    public async Task CheckAll(CancellationToken cancel = default, bool NotifiWhenCancel = false)
    {
        // Set for the whole run and cleared at the end, on normal completion as well as after
        // cancellation.
        AutoCheckIsWork = true;
        try
        {
            // The loop runs through Task.Run so the caller isn't blocked while filters are
            // enumerated and started.
            await Task.Run(async () =>
            {
                List<Task> tasks = new();
                try
                {
                    foreach (var task in TaskFilterModels)
                    {
                        // Checked before each filter, so a cancel stops any further filters from
                        // starting. Filters already started receive the same token.
                        cancel.ThrowIfCancellationRequested();
                        
                        // Yields between filters so other pending work can run during a long loop.
                        await TaskEx.YieldAsync();

                        //Пропускаем запуск, если TaskFilter в активном состояниии
                        if (WindowCheck.ExistWindowInAppByTitle("Filter " + task.Name, true))
                        {
                            Notifier.Show("Task in Edit mode,\nplease close window " + task.Name, NotifyType.Warning, "Close window", TimeSpan.FromSeconds(10), trimType: Notification.Wpf.NotificationTextTrimType.AttachIfMoreRows);
                            continue;
                        }

                        // Filters that are already initialized are skipped. The others start right
                        // away, and their tasks are collected so they all run at the same time.
                        if (!task.Initialized)
                            tasks.Add(task.EnableFilter(Faults, cancel));
                    }
                    // The inner catch absorbs every exception from the loop and from the filters,
                    // cancellation included.
                    await Task.WhenAll(tasks);
                }
                catch (Exception)
                {
                }
            }, cancel).ConfigureAwait(true);

            // Because the inner catch absorbs cancellation, this call raises it again so the
            // handler below can notify the user and reset the filters.
            cancel.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException)
        {
            if (NotifiWhenCancel)
                Notifier.ShowCancellation();

            // Cancelled filters can be left with IsProcessStart set, so every filter still flagged
            // as running is reset.
            TaskFilterModels.Where(t => t.IsProcessStart).ForEach(t => t.IsProcessStart = false);
        }

        // Reached after normal completion and after cancellation, so the running flag is cleared
        // in both cases.
        AutoCheckIsWork = false;
    }

    #endregion

    #region AutoCheckIsWork : bool - Флаг выполнения авто-проверки всех Task'ов

    private bool _AutoCheckIsWork;
    /// <summary>Флаг выполнения авто-проверки всех Task'ов</summary>
    public bool AutoCheckIsWork { get => _AutoCheckIsWork; set => Set(ref _AutoCheckIsWork, value); }

    #endregion

    #region OpenTaskResultWindowCommand : ICommand<TaskFilter> - Открыть окно результата фильтрации Task'а

    /// <summary>Открыть окно результата фильтрации Task'а</summary>
    public ICommand OpenTaskResultWindowCommand { get; }

    /// <summary>Метод выполнения команды "Открыть окно результата фильтрации Task'а"</summary>
    /// <param name="task">Ссылка на <see cref="TaskFilter"/></param>
    private void OnOpenTaskResultWindowCommandExecuted(TaskFilter task) => task.OpenTaskResultWindow();

    #endregion

    #region OperationCancellCommand : ICommand - Отменить операцию поиска

    /// <summary>Отменить операцию поиска</summary>
    public ICommand OperationCancellCommand { get; }

    /// <summary>Метод выполнения команды "Отменить операцию поиска"</summary>
    private void OnOperationCancellCommandExecuted() => _CancelSource?.Cancel();

    #endregion

    #region OpenFullResultWindowCommand : ICommand - Открыть общее окно результата фильтрации всех Task'ов

    /// <summary>Открыть общее окно результата фильтрации всех Task'ов</summary>
    public ICommand OpenFullResultWindowCommand { get; }

    /// <summary>Метод выполнения команды "Открыть общее окно результата фильтрации всех Task'ов"</summary>
    private void OnOpenFullResultWindowCommandExecuted()
    {

        // Merged from all filters in this window, with duplicates removed, before the result
        // window is built.
        var faults = GetAllFindFaults();
        var windowTitle = "Faults by TaskFilter - " + CheckName;

        // Only one merged-result window is opened per check name.
        if (WindowCheck.ExistWindowInAppByTitle(windowTitle, true))
            return;

        FaultsViewModel model = new(faults, windowTitle);
        model.OpenFilterFaultsWindow.Execute(null);
    }

    #endregion

    #region CreateTaskReportCommand : ICommand<TaskFilter> - Сформировать отчет о выполнении Task'а

    /// <summary>Сформировать отчет о выполнении Task'а</summary>
    public ICommand CreateTaskReportCommand { get; }

    private async void OnCreateTaskReportCommandExecuted(TaskFilter? task)
    {
        if (task is null) return;

        // One timestamp is taken so the date and time in the suggested file name come from the
        // same moment.
        var date = DateTime.Now;

        // Создание диалогового окна
        VistaSaveFileDialog dialog = new()
        {
            Title = "Save task: " + task.Name,
            Filter = "Excel Files (*.xlsx)|*.xlsx",
            FileName = $"Task report {task.Name} {date.ToShortDateString()} {date.ToShortTimeString().Replace(':', '.')}".GetValidFileName('_'),
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
            RestoreDirectory = true,
            DefaultExt = ".xlsx",
            AddExtension = true
        };

        // ShowDialog returns a nullable bool, so both false and null count as a cancelled dialog.
        if (dialog.ShowDialog() is not true)
            return;

        string FilePath = dialog.FileName;

        await GenerateReport(FilePath, task).ConfigureAwait(false);
    }

    /// <summary>Сформировать отчет по Task</summary>
    /// <param name="FilePath">Путь к файлу выгрузки</param>
    /// <param name="task">Выгружаемый Task</param>
    public async Task GenerateReport(string FilePath, TaskFilter task)
    {
        // If the report template file is missing, no export is attempted and an error is shown.
        var temlateName = TaskReport.GetCurrentTemlateName();
        if (!File.Exists(temlateName))
        {
            Notifier.Show("Не найден шаблон отчёта", NotifyType.Error);
            return;
        }

        // The export reports success through its bool result. On false, only the error notice with
        // the target path is shown.
        if (await TaskReport.InitExportAsync(FilePath, temlateName, task, _ScriptFileName))
        {
            try
            {
                FileInfo fileInfo = new(FilePath);
                var directory = new DirectoryInfo(fileInfo.DirectoryName!);
                // The file pop-up is shown only when the target directory exists.
                if (directory.Exists)
                    Notifier.ShowFilePopUpMessage(FilePath, true);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Notifier.Show($"Неизвестная ошибка\n {ex.Message}", NotifyType.Error);
            }
        }
        else
        {
            Notifier.Show($"Error to save report\r\n" + FilePath, NotifyType.Error);
        }
    }

    #endregion

    private void InitTaskFilter()
    {
        // Both folders are created up front so that the later EnumerateFiles call on the filter
        // folder finds a directory to read.
        if (!Directory.Exists(TaskFilter.TaskFiltersStandardPath))
            Directory.CreateDirectory(TaskFilter.TaskFiltersStandardPath);

        if (!Directory.Exists(Check.ChecksPath))
            Directory.CreateDirectory(Check.ChecksPath);

        // A new collection replaces the current one, so reloading never adds filters twice.
        TaskFilterModels = new();

        // A null, empty or whitespace check name loads every filter file. Otherwise only the
        // filters named in TaskNames are loaded.
        if (CheckName.IsNullOrWhiteSpace())
            Load();
        else
            Load(TaskNames!);
    }

    /// <summary>Инициализировать TaskFilter'ы из папки по умолчанию</summary>
    private void Load() => TaskFilterModels.AddRange(Directory.EnumerateFiles(TaskFilter.TaskFiltersStandardPath)
           .Select(f => new FileInfo(f))
           .Where(f => f.Extension == TaskFilter.FileExtension)
           .Select(f => f.GetFileNameWithoutExtension())
           .Select(f => new TaskFilter(f)));

    /// <summary>Инициализировать TaskFilter'ы из папки по умолчанию</summary>
    private void Load(IEnumerable<string> task_names)
    {
        // Copied into an array once, so the name list isn't enumerated again for every file
        // checked.
        string[] names = task_names as string[] ?? task_names.ToArray();
        if (names.Length == 0)
            return;
        
        // For example, with names ["A", "C"] and files A, B and C with the filter extension, only
        // filters A and C are created. A listed name that has no file is simply skipped.
        var tasks = Directory.EnumerateFiles(TaskFilter.TaskFiltersStandardPath)
           .Select(f => new FileInfo(f))
           .Where(f => f.Extension == TaskFilter.FileExtension)
           .Select(f => f.GetFileNameWithoutExtension())
           .Where(f => names.Contains(f))
           .Select(f => new TaskFilter(f))
           .ToArray();

        if (tasks.Length == 0) return;
        TaskFilterModels.AddRange(tasks);
    }

    /// <summary>Открыть окно с TaskFilter'ами</summary>
    public void OpenTaskFiltersWindow()
    {
        if (WindowCheck.ExistWindowInAppByTitle(Title, true))
            return;

        TaskFiltersWindow window = new()
        {
            DataContext = this
        };
        window.Show();
    }

    /// <summary>
    /// Keeps the first occurrence of each fault, in filter order. For example, if two filters both
    /// found fault X, the result holds X once. Duplicates are detected with List.Contains, which
    /// uses the fault's equality.
    /// </summary>
    public IEnumerable<FaultComplexInfo> GetAllFindFaults()
    {
        var faults = new List<FaultComplexInfo>();

        foreach (TaskFilter t in TaskFilterModels)
        {
            foreach (FaultComplexInfo f in t.FiltredFaults)
            {
                if (!faults.Contains(f))
                    faults.Add(f);
            }
        }

        return faults;
    }

    /// <summary>
    /// Lets bindings that depend on the filter list refresh when any subscribed filter changes one
    /// of its properties.
    /// </summary>
    private void OnTaskFilterPropertyChanged(object? Sender, PropertyChangedEventArgs Args)
    {
        OnPropertyChanged(nameof(TaskFilterModels));
    }
}
