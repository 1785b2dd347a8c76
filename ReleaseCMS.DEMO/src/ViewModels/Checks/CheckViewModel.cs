/*
 * Edits and runs one "check", which is a named list of task names stored in its own file. Users
 * can move names between the check and the rest of the known tasks, narrow both lists by text,
 * then save, rename or delete the check file. _NotIncludedTask holds every known name that is not
 * in the check. NotIncludingTask and FiltredTask are the filtered views that the window binds to.
 * Any change to Check.TaskNames clears the last result (DropCheck) and rebuilds both views.
 * OpenCheckSettingWindow fills _NotIncludedTask before those views are used, and StartCheck builds
 * Tasks on demand before it runs them.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Checks;
using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.ViewModels.Tasks;
using ReleaseCMS.DEMO.Views.Checks;
using FendeVel.Utilities.Commands;
using FendeVel.Utilities.Logging;
using FendeVel.Utilities.WPF.Notifications;
using LogType = FendeVel.Utilities.Logging.LogType;
using Notification.Wpf.Classes;
using Notification.Wpf;
using MathCore.ViewModels;
using Log = FendeVel.Utilities.Logging.Log;


namespace ReleaseCMS.DEMO.ViewModels.Checks;
public class CheckViewModel : ViewModel
{
    #region Private Fields

    private string _AllTaskNameTextFilter = string.Empty;
    private string _IncludingNamesTextFilter = string.Empty;
    private readonly string _ScriptFileName;
    /// <summary>
    /// Every task name the program knows. GetNotIncludingTask splits this into included and
    /// not-included names.
    /// </summary>
    private IEnumerable<string>? _KnownTask;
    /// <summary>
    /// Set by LoadFromFile and cleared by DropCheck and Rename, so the next StartCheck rebuilds
    /// Tasks from the current names.
    /// </summary>
    private bool _IsTasksWasLoaded;
    /// <summary>
    /// Unfiltered list of names outside the check. It stays null until OpenCheckSettingWindow fills
    /// it, and the add and remove commands keep it in step.
    /// </summary>
    private List<string> _NotIncludedTask;
    private ObservableCollection<string> _FiltredTask;
    private ObservableCollection<string> _NotIncludingTask;
    private bool _Initialized;
    /// <summary>
    /// Null means there is no finished result; true or false is the result of the last StartCheck.
    /// </summary>
    private bool? _HaveFaults;
    private int _LastCheckFaultsCount;
    private TaskFiltersViewModel _Tasks;
    private Check? _Check;
    private int _CountReadyTask;
    private bool _IsProcessStart;

    #endregion

    #region Public Properties

    /// <summary>
    /// Also the key used to find, close or detect the settings window.
    /// </summary>
    public string Title => "Check: " + Check?.Name;

    /// <summary>
    /// Passed unchanged to each TaskFiltersViewModel that LoadFromFile builds.
    /// </summary>
    private IEnumerable<FaultComplexInfo>? Faults { get; }

    public ObservableCollection<string> FiltredTask
    {
        get => _FiltredTask;
        set => Set(ref _FiltredTask, value);
    }
    public ObservableCollection<string> NotIncludingTask
    {
        get => _NotIncludingTask;
        set => Set(ref _NotIncludingTask, value);
    }
    /// <summary>
    /// The value is always stored, but the list is filtered again only while the settings window
    /// with this Title is open.
    /// </summary>
    public string AllTaskNameTextFilter
    {
        get => _AllTaskNameTextFilter;
        set
        {
            Set(ref _AllTaskNameTextFilter, value);

            if (!WindowCheck.ExistWindowInAppByTitle(Title)) return;
            OnAllTaskFilterTextChanged();
        }
    }
    /// <summary>
    /// Same rule as AllTaskNameTextFilter, applied to the names already in the check.
    /// </summary>
    public string IncludingNamesTextFilter
    {
        get => _IncludingNamesTextFilter;
        set
        {
            Set(ref _IncludingNamesTextFilter, value);

            if (!WindowCheck.ExistWindowInAppByTitle(Title)) return;
            OnInqludingTaskTextChanged();
        }
    }
    [XmlIgnore]
    public bool Initialized
    {
        get => _Initialized;
        set => Set(ref _Initialized, value);
    }
    [XmlIgnore]
    public bool? HaveFaults
    {
        get => _HaveFaults;
        set => Set(ref _HaveFaults, value);
    }
    [XmlIgnore]
    public int LastCheckFaultsCount
    {
        get => _LastCheckFaultsCount;
        set => Set(ref _LastCheckFaultsCount, value);
    }
    public TaskFiltersViewModel Tasks
    {
        get => _Tasks;
        set => Set(ref _Tasks, value);
    }
    public Check? Check
    {
        get => _Check;
        set => Set(ref _Check, value);
    }
    public int CountReadyTask
    {
        get => _CountReadyTask;
        set => Set(ref _CountReadyTask, value);
    }
    public bool IsProcessStart
    {
        get => _IsProcessStart;
        set => Set(ref _IsProcessStart, value);
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Creates an empty instance; Check and the commands stay unset.
    /// </summary>
    public CheckViewModel() : base(true) { }

    /// <summary>
    /// Uses CheckName to locate the check file. Saved task names are loaded before the change
    /// handlers are attached, so loading does not clear any state.
    /// </summary>
    public CheckViewModel(
        IEnumerable<FaultComplexInfo>? faults,
        string ScriptFileName,
        string CheckName,
        IEnumerable<string>? knownTasks) : base(true)
    {
        _ScriptFileName = ScriptFileName;
        Faults = faults;
        Check = new Check { Name = CheckName };

        _KnownTask = knownTasks;

        #region Check files init

        // Creates the checks folder if needed.
        if (!Directory.Exists(Check.ChecksPath))
            Directory.CreateDirectory(Check.ChecksPath);

        // A new check is written right away so its file exists. An existing file fills Check from
        // disk.
        if (!File.Exists(Check.CheckFilePath))
            Check.Save();
        else
            Check.Load();

        #endregion

        #region Check event init

        // The handlers run in the order they were added: DropCheck first, then both filtered views
        // are rebuilt. Every add, remove or clear therefore discards the last result.
        Check.TaskNames.CollectionChanged += OnTaskChanged;
        Check.TaskNames.CollectionChanged += (_, _) =>
        {
            OnAllTaskFilterTextChanged();
            OnInqludingTaskTextChanged();
        };

        #endregion

        #region Commands

        AddAllTaskCommand = new LambdaCommand(OnAddAllTaskCommandExecuted);
        RemoveAllTaskCommand = new LambdaCommand(OnRemoveAllTaskCommandExecuted);
        AddTaskToCheckCommand = new LambdaCommand<string>(OnAddTaskToCheckCommandExecuted);
        RemoveTaskFromCheckCommand = new LambdaCommand<string>(OnRemoveTaskFromCheckCommandExecuted);
        SaveCheckFileCommand = new LambdaCommand(OnSaveCheckFileCommandExecuted);
        ClearInqludingFilterTextCommand = new LambdaCommand(OnClearInqludingFilterTextCommandExecuted);
        ClearAllTaskFilterCommand = new LambdaCommand(OnClearAllTaskFilterCommandExecuted);

        #endregion
    }

    #endregion

    #region Commands

    #region Filter

    /// <summary>
    /// Rebuilds NotIncludingTask as a new collection, so the bound list is swapped out rather than
    /// edited. Matching is a case-insensitive substring test done by upper-casing both sides. For
    /// example, the filter "eng" keeps "ENG_OIL" and drops "APU_START". A blank filter copies the
    /// full list.
    /// </summary>
    private void OnAllTaskFilterTextChanged()
    {
        if (string.IsNullOrWhiteSpace(AllTaskNameTextFilter))
        {
            NotIncludingTask = new ObservableCollection<string>(_NotIncludedTask);
            return;
        }
        var query = _NotIncludedTask
            .Where(t => t.ToUpper().Contains(AllTaskNameTextFilter.ToUpper()))
            .ToArray();

        NotIncludingTask = query.Length == 0 ? new() : new(query);
    }
    /// <summary>
    /// With a blank filter, FiltredTask is the same instance as Check.TaskNames, so edits show up
    /// directly. With a filter set, it is a copy that is refreshed only through the
    /// CollectionChanged handler. Matching lower-cases both sides.
    /// </summary>
    private void OnInqludingTaskTextChanged()
    {
        if (string.IsNullOrWhiteSpace(IncludingNamesTextFilter))
        {
            FiltredTask = Check.TaskNames;
            return;
        }
        var query = Check.TaskNames
            .Where(t => t.ToLower().Contains(IncludingNamesTextFilter.ToLower()))
            .ToArray();

        FiltredTask = query.Length == 0 ? new() : new(query);
    }
    #endregion
    #region Clear filter

    /// <summary>Очистить фильтр по вкл. задачам</summary>
    public ICommand ClearInqludingFilterTextCommand { get; }
    /// <summary>Очистить фильтр по вкл. задачам</summary>
    private void OnClearInqludingFilterTextCommandExecuted() => IncludingNamesTextFilter = string.Empty;

    /// <summary>Очистить фильтр по всем задачам</summary>
    public ICommand ClearAllTaskFilterCommand { get; }
    /// <summary>Очистить фильтр по всем задачам</summary>
    private void OnClearAllTaskFilterCommandExecuted() => AllTaskNameTextFilter = string.Empty;
    #endregion
    #region add / remove task

    /// <summary>Добавить в проверку все задачи по фильтру</summary>
    public ICommand AddAllTaskCommand { get; }

    /// <summary>Добавить в проверку все задачи по фильтру</summary>
    private void OnAddAllTaskCommandExecuted()
    {
        // Adds the tasks that pass the current filter; the others stay in the not-included list.
        Check.TaskNames.AddRange(NotIncludingTask);
        // Takes every name now in the check out of the master list, including any name that
        // appeared more than once.
        _NotIncludedTask.RemoveAll(Check.TaskNames.Contains);
        // Every name this view held has just been added, so it is emptied.
        NotIncludingTask.Clear();
    }

    /// <summary>Удалить из проверки все задачи</summary>
    public ICommand RemoveAllTaskCommand { get; }

    /// <summary>Удалить из проверки все задачи</summary>
    private void OnRemoveAllTaskCommandExecuted()
    {
        // The names are returned to the master list and the view is refreshed before the clear.
        // Clear then raises its own change event, which runs DropCheck and the refresh handlers,
        // and the view is refreshed once more.
        _NotIncludedTask.AddRange(Check.TaskNames);
        OnAllTaskFilterTextChanged();

        Check.TaskNames.Clear();
        OnAllTaskFilterTextChanged();
    }

    /// <summary>Добавить одну задачу в проверку по имени: передача в качестве аргумента имени задачи</summary>
    public ICommand AddTaskToCheckCommand { get; }

    /// <summary>Добавить одну задачу в проверку по имени: аргумент - строка - имени задачи</summary>
    private void OnAddTaskToCheckCommandExecuted(string new_task_name)
    {
        // Blank names are ignored.
        if (string.IsNullOrWhiteSpace(new_task_name)) return;

        // A name already in the check is not added a second time.
        if (!Check.TaskNames.Contains(name => name == new_task_name))
        {
            // Add raises the refresh handlers while the name is still in _NotIncludedTask, so the
            // rebuilt NotIncludingTask still holds it. The two removals after it take the name out
            // of both lists.
            Check.TaskNames.Add(new_task_name);
            NotIncludingTask.Remove(new_task_name);
            _NotIncludedTask.Remove(new_task_name);
        }
    }

    /// <summary>Убрать задачу из проверки по имени: в качестве аргумента передать имя задачи</summary>
    public ICommand RemoveTaskFromCheckCommand { get; }

    /// <summary>Убрать задачу из проверки по имени: в качестве аргумента передать имя задачи</summary>
    private void OnRemoveTaskFromCheckCommandExecuted(string task_name)
    {
        // Names not in the check are ignored.
        if (Check.TaskNames.Contains(name => name == task_name))
        {
            // Remove rebuilds NotIncludingTask before _NotIncludedTask gets the name. The two adds
            // after it put the name in both lists.
            Check.TaskNames.Remove(task_name);
            NotIncludingTask.Add(task_name);
            _NotIncludedTask.Add(task_name);
        }
    }
    #endregion

    #region save check
    /// <summary>Сохранить проверку</summary>
    public ICommand SaveCheckFileCommand { get; }

    /// <summary>Сохранить проверку</summary>
    private async void OnSaveCheckFileCommandExecuted()
    {
        await TaskEx.YieldAsync();//чтобы не было замеречания: Эта проверка менее вероятна, так как перед ожиданием используется оператор await.
        _ = await Task.Run(() => Check.Save()).ConfigureAwait(false);

        WindowCheck.CloseIfOpen(Title);
    }

    #endregion
    #endregion

    #region methods

    #region Get neccessary task func

    /// <summary> Получить все задачи, которые не включены в проверку </summary>
    private async Task<IEnumerable<string>?> GetNotIncludingTask()
    {
        // Each known name is compared with a working copy of the check's names. A match removes
        // one occurrence from the copy, so duplicates are counted. For example, known [A, B, A]
        // against check [A]: the first A matches and is removed, while B and the second A are not
        // found. The result is [B, A].
        List<string> nonIncluded = new List<string>();
        var not_checed_task = Check.TaskNames.ToList();

        foreach (var task_filter in _KnownTask)
        {
            // Each iteration is awaited before the next starts, so the passes over the lists run
            // one after another.
            await Task.Run(() =>
            {
                bool have = false;
                //ищем все записанные задачи в проверке
                foreach (var item in not_checed_task)
                {
                    if (item == task_filter)
                    {
                        have = true;
                        lock (not_checed_task) not_checed_task.Remove(item);
                        break;//закончить перебор
                    }
                }
                if (!have)//если не не нашли задания среди проверяемых то добавляем в не проверяемые
                    lock (nonIncluded) nonIncluded.Add(task_filter);
            });
        }
        return nonIncluded;
    }

    #endregion

    #region Loader and changer

    #region Loader

    /// <summary>
    /// Изменение информации о фильтрах
    /// </summary>
    private void OnTaskChanged(object? Sender, PropertyChangedEventArgs PropertyChangedEventArgs)
    {
        DropCheck();
    }

    /// <summary>
    /// Fired by changes to Check.TaskNames or to the task model collection.
    /// </summary>
    private void OnTaskChanged(object? Sender, NotifyCollectionChangedEventArgs E)
    {
        DropCheck();
    }

    /// <summary>
    /// Resets every result field and the count of ready tasks, and marks Tasks for rebuilding.
    /// </summary>
    private void DropCheck()
    {
        Initialized = false;
        HaveFaults = null;
        LastCheckFaultsCount = 0;
        CountReadyTask = 0;
        _IsTasksWasLoaded = false;
    }

    /// <summary>
    /// Builds the task models from the faults, script file, check name and current task names, at
    /// most once until the next DropCheck or Rename.
    /// </summary>
    private void LoadFromFile()
    {
        if (_IsTasksWasLoaded)
            return;
        Tasks = new TaskFiltersViewModel(Faults, _ScriptFileName, Check.Name, Check.TaskNames);
        // Adding or removing a task model also discards the last result.
        Tasks.TaskFilterModels.CollectionChanged += OnTaskChanged;
        _IsTasksWasLoaded = true;
    }

    #endregion

    /// <summary>Удалить проверку</summary>
    public void RemoveCheck()
    {
        // Deletes only the file; this instance and its lists are left unchanged.
        if (File.Exists(Check.CheckFilePath))
            File.Delete(Check.CheckFilePath);
    }

    /// <summary>Изменить имя проверки</summary>
    /// <param name="new_name">Новое имя проверки</param>
    /// <returns>Значение переименования</returns>
    public bool Rename(string new_name)
    {
        var old_name = Check.Name;
        var old_file = Check.CheckFilePath;
        try
        {
            // The old file is deleted only once the check is saved under the new name (a name that
            // differs only in case names the same file on Windows); if the save fails the name
            // goes back and the old file stays.
            Check.Name = new_name;
            if (Check.Save())
            {
                // Two paths that differ only in letter case point to the same file, and that file
                // must not be deleted.
                if (!string.Equals(old_file, Check.CheckFilePath, StringComparison.OrdinalIgnoreCase))
                    File.Delete(old_file);
                // Tasks was built with the old name, so it is rebuilt on the next run.
                _IsTasksWasLoaded = false;
                return true;
            }
            else
            {
                Check.Name = old_name;
                return false;
            }
        }
        catch (Exception Error)
        {
            Check.Name = old_name;
            Notifier.Show("Error: " + Error.Message, NotifyType.Error);
            return false;
        }
    }

    /// <summary>
    /// Raised once for each task model that finishes initializing. DropCheck resets the count to
    /// zero.
    /// </summary>
    private void ChangeCountOfReadyTask()
    {
        CountReadyTask++;
    }
    #endregion

    #region Check

    /// <summary>
    /// Builds Tasks if needed, runs every task model, then publishes the totals. With no task
    /// models it returns and changes nothing.
    /// </summary>
    public async Task StartCheck(CancellationToken cancel = default)
    {
        await TaskEx.YieldAsync();//чтобы не было замеречания: Эта проверка менее вероятна, так как перед ожиданием используется оператор await
        LoadFromFile();
        if (Tasks.TaskFilterModels.Count == 0) return;

        Initialized = false;
        IsProcessStart = true;

        // The handler is removed before it is added, so repeated runs never attach it twice and
        // each task is counted once.
        Tasks.TaskFilterModels.ForEach(t =>
        {
            t.OnInitialized -= ChangeCountOfReadyTask;
            t.OnInitialized += ChangeCountOfReadyTask;
        });

        // Because of ConfigureAwait(false) the rest of the method may run on a pool thread. This
        // is why the bound properties are set through the Dispatcher.
        await Tasks.CheckAll(cancel, false).ConfigureAwait(false);
        bool have_faults = Tasks.TaskFilterModels.Contains(t => t.Initialized && t.HaveFaults == true);
        var count = Tasks.GetAllFindFaults().Count();
        Application.Current.Dispatcher.Invoke(() =>
        {
            IsProcessStart = false;
            // True only when every task model reports that it is initialized.
            Initialized = !Tasks.TaskFilterModels.Contains(t => !t.Initialized);
            HaveFaults = have_faults;
            LastCheckFaultsCount = count;
        });

        // These handlers are attached after the results are written, so later edits to a task
        // clear them.
        foreach (var task in Tasks.TaskFilterModels)
            task.PropertyChanged += OnTaskChanged;
    }

    /// <summary>
    /// Marks the view as busy, shows a progress notice, prepares both lists, then opens the
    /// settings dialog.
    /// </summary>
    public async void OpenCheckSettingWindow()
    {
        IsProcessStart = true;
        CheckSettingWindow? window = null;

        using var progress_window = Notifier.ShowProgressBar("Initialize setting", false);

        try
        {
            await TaskEx.YieldAsync();//чтобы не было замеречания: Эта проверка менее вероятна, так как перед ожиданием используется оператор await
            // NotIncludingTask is null only before the first open, so the known names are split
            // once. Later opens reuse the lists that the commands keep up to date.
            if (NotIncludingTask == null)
            {
                var found = await GetNotIncludingTask().ConfigureAwait(true);
                _NotIncludedTask = found.ToList();
                OnAllTaskFilterTextChanged();
            }
            OnInqludingTaskTextChanged();
            // If a window with this Title already exists, no second window is opened.
            if (WindowCheck.ExistWindowInAppByTitle(Title, true)) return;
        }
        catch (OperationCanceledException)
        {
            Notifier.Show("Operation was cancelled",
                NotifyType.Warning, "Сancellation", TimeSpan.FromSeconds(5));
            IsProcessStart = false;
            return;
        }

        // The dialog is created on the UI thread. ShowDialog blocks until it closes, and only then
        // is IsProcessStart cleared.
        Application.Current.Dispatcher.Invoke(() =>
        {
            window = new CheckSettingWindow
            {
                DataContext = this,
            };
            window.ShowDialog();
            IsProcessStart = false;
        });
    }

    #endregion

    #endregion
}
