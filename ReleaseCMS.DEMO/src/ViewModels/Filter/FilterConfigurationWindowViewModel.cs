/*
 * Keeps the editable list of fault filter records for one filter file, plus a text search over
 * chosen fields and a three-state flag saying whether all filters are enabled. The path
 * constructor creates the commands, loads the file when it exists and is not locked, derives
 * AllFiltersEnable from the loaded statuses, and only then subscribes to list and item changes so
 * that StateChanged marks later edits. Loading, copying, adding and Excel synchronization all
 * place records into Filters with an ID one above the last entry's. Loading and synchronization
 * skip records whose compared fields match a filter already present. FiltredList is rebuilt from
 * Filters and FindString by OnFindRowOnChanged, and saving writes this whole view model as XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.Filter;
using FendeVel.Utilities.Logging;

using Notification.Wpf.Classes;

using Ookii.Dialogs.Wpf;

using ReleaseCMS.DEMO.Classes.Fault;
using ReleaseCMS.DEMO.Views;

using FendeVel.Utilities.Extensions;
using FendeVel.Utilities.Finder;
using FendeVel.Utilities.Serializer;
using FendeVel.Utilities.WPF.Notifications;
using FendeVel.Utilities.Commands;

namespace ReleaseCMS.DEMO.ViewModels.Filter
{
    [Serializable]
    public class FilterConfigurationWindowViewModel : MathCore.ViewModels.ViewModel
    {
        #region Property

        /// <summary>
        /// Initialized here so an instance made by the parameterless constructor starts with an
        /// empty list rather than null.
        /// </summary>
        private ObservableCollection<FilterConfigurationModel> _Filters = new();

        /// <summary>
        /// Raised to true by the two change handlers. Nothing in this class sets it back to false,
        /// so it reports whether anything changed since construction.
        /// </summary>
        [XmlIgnore]
        public bool StateChanged;

        /// <summary>Описание</summary>
        private string _Description;

        /// <summary>Путь к файлу фильтров</summary>
        [XmlIgnore] 
        public string FiltersFilePath { get; private set; }

        public string Description { get => _Description; set => Set(ref _Description, value); }

        /// <summary>
        /// Replacing the list also reruns the search, so FiltredList follows the new collection.
        /// </summary>
        public ObservableCollection<FilterConfigurationModel> Filters { get => _Filters; set { Set(ref _Filters, value); OnFindRowOnChanged(); } }

        /// <summary>Отфильтрованный список фильтров </summary>
        [XmlIgnore]
        private ObservableCollection<FilterConfigurationModel> _FiltredList;

        /// <summary>Отфильтрованный список фильтров </summary>
        [XmlIgnore]
        public ObservableCollection<FilterConfigurationModel> FiltredList { get => _FiltredList; set => Set(ref _FiltredList, value); }

        /// <summary>Выделиный фильтр </summary>
        [XmlIgnore] 
        private FilterConfigurationModel _SelectedFilter;

        /// <summary>Выделиный фильтр </summary>
        [XmlIgnore]
        public FilterConfigurationModel SelectedFilter { get => _SelectedFilter; set => Set(ref _SelectedFilter, value); }

        /// <summary>
        /// Empty by default, which makes OnFindRowOnChanged show the whole Filters list.
        /// </summary>
        [XmlIgnore] 
        private string _FindString = string.Empty;

        /// <summary>Статус всех фильтров</summary>
        private bool? _AllFiltersEnable;

        /// <summary>Статус всех фильтров</summary>
        public bool? AllFiltersEnable { get => _AllFiltersEnable; set => Set(ref _AllFiltersEnable, value); }

        /// <summary>Поиск по ID фильтра</summary>
        private bool _FindByFilterID;

        /// <summary>Поиск по расположению отчварки</summary>
        private bool _FindByLeg;

        /// <summary>Поиск по дате отчварки</summary>
        private bool _FindByFaultDate;

        /// <summary>Поиск по времени отчварки</summary>
        private bool _FindByFaultTime;

        /// <summary>Поиск по номеру рейса</summary>
        private bool _FindByFlightNo;

        /// <summary>Поиск по времени старта шаблона</summary>
        private bool _FindByStartTime;

        /// <summary>Поиск по времени конца шаблона</summary>
        private bool _FindByEndTime;

        /// <summary>Поиск по пункту отправления </summary>
        private bool _FindByDeparture;

        /// <summary>Поиск по пункту назначения </summary>
        private bool _FindByDestination;

        /// <summary> Поиск по MSName </summary>
        private bool _FindByMSName;

        /// <summary>Поиск по кодам ATA </summary>
        private bool _FindByATACode;

        /// <summary>Поиск по ID отчварки</summary>
        private bool _FindByFaultID;

        /// <summary>Поиск по коду устранения неисправности</summary>
        private bool _FindByTroubleShutingText;

        /// <summary>Поиск по состоянию отчварки</summary>
        private bool _FindByFaultState;

        /// <summary>Поиск по фазе полёта</summary>
        private bool _FindByFlightPhase;

        /// <summary>Поиск записей где станция отправления AWM</summary>
        private bool _FindByOriginSTName;

        /// <summary>Поиск по действию фильтра</summary>
        private bool _FindByFilterStatus;

        /// <summary>Поиск по ID фильтра</summary>
        public bool FindByFilterID { get => _FindByFilterID; set => Set(ref _FindByFilterID, value); }

        /// <summary>Поиск по расположению отчварки</summary>
        public bool FindByLeg { get => _FindByLeg; set => Set(ref _FindByLeg, value); }

        /// <summary>Поиск по дате отчварки</summary>
        public bool FindByFaultDate { get => _FindByFaultDate; set => Set(ref _FindByFaultDate, value); }

        /// <summary>Поиск по времени отчварки</summary>
        public bool FindByFaultTime { get => _FindByFaultTime; set => Set(ref _FindByFaultTime, value); }

        /// <summary>Поиск по номеру рейса</summary>
        public bool FindByFlightNo { get => _FindByFlightNo; set => Set(ref _FindByFlightNo, value); }

        /// <summary>Поиск по времени старта шаблона</summary>
        public bool FindByStartTime { get => _FindByStartTime; set => Set(ref _FindByStartTime, value); }

        /// <summary>Поиск по времени конца шаблона</summary>
        public bool FindByEndTime { get => _FindByEndTime; set => Set(ref _FindByEndTime, value); }

        /// <summary>Поиск по пункту отправления </summary>
        public bool FindByDeparture { get => _FindByDeparture; set => Set(ref _FindByDeparture, value); }

        /// <summary>Поиск по пункту назначения </summary>
        public bool FindByDestination { get => _FindByDestination; set => Set(ref _FindByDestination, value); }

        /// <summary> Поиск по MSName </summary>
        public bool FindByMSName { get => _FindByMSName; set => Set(ref _FindByMSName, value); }

        /// <summary>Поиск по кодам ATA </summary>
        public bool FindByATACode { get => _FindByATACode; set => Set(ref _FindByATACode, value); }

        /// <summary>Поиск по ID отчварки</summary>
        public bool FindByFaultID { get => _FindByFaultID; set => Set(ref _FindByFaultID, value); }

        /// <summary>Поиск по коду устранения неисправности</summary>
        public bool FindByTroubleShutingText { get => _FindByTroubleShutingText; set => Set(ref _FindByTroubleShutingText, value); }

        /// <summary>Поиск по состоянию отчварки</summary>
        public bool FindByFaultState { get => _FindByFaultState; set => Set(ref _FindByFaultState, value); }

        /// <summary>Поиск по фазе полёта</summary>
        public bool FindByFlightPhase { get => _FindByFlightPhase; set => Set(ref _FindByFlightPhase, value); }

        /// <summary>Поиск записей где станция отправления AWM</summary>
        public bool FindByOriginSTName { get => _FindByOriginSTName; set => Set(ref _FindByOriginSTName, value); }

        /// <summary>Поиск по действию фильтра</summary>
        public bool FindByFilterStatus { get => _FindByFilterStatus; set => Set(ref _FindByFilterStatus, value); }

        /// <summary>Условие поиска </summary>
        [XmlIgnore] public string FindString { get => _FindString; set { Set(ref _FindString, value); OnFindRowOnChanged(); } }

        #endregion

        /// <summary>
        /// A bare instance: it creates no commands, sets no file path and subscribes to nothing.
        /// LoadFilterFromFile reads a file into an object of this type and takes only Description
        /// and Filters from it.
        /// </summary>
        public FilterConfigurationWindowViewModel() : base(true) { }

        /// <summary>Инициализация</summary>
        public FilterConfigurationWindowViewModel(string FilterFilePath) : base(true)
        {
            _Filters = new ObservableCollection<FilterConfigurationModel>();
            _FindString = string.Empty;
            // Every later local save, local load, window title, rename and delete uses this path.
            FiltersFilePath = FilterFilePath;

            #region Commands

            //Добавление нового фильтра
            AddNewEmptyFilterCommand = new LambdaCommand(OnAddNewEmptyFilterCommandExecute);

            //Удаление фильтра
            DeleteFilterCommand = new LambdaCommand<int>(OnDeleteFilterCommandExecute, CanDeleteFilterCommandExecute);

            //Сохранить локально фильтры
            LocalSaveFilterCommand = new LambdaCommand<ObservableCollection<FilterConfigurationModel>>(OnLocalSaveFilterCommandExecute);

            // Сохранение всех фильтров
            SaveFilterCommand = new LambdaCommand<ObservableCollection<FilterConfigurationModel>>(OnSaveFilterCommandExecute);

            // Сохранение всех фильтров автоматически
            SaveOnCloseCommand = new LambdaCommand(OnSaveOnCloseCommandExecuted);

            // Копирование фильтра
            CopyFilterCommand = new LambdaCommand<FilterConfigurationModel>(OnCopyFilterCommandExecute, CanCopyFilterCommandExecute);

            // Загрузка фильтра из последнего файла (локально)
            LoadFilterFromLocalFileCommand = new LambdaCommand(OnLoadFilterFromLocalFileCommandExecute);

            // Загрузить фильтр из файла
            LoadFilterFromFileCommand = new LambdaCommand(LoadFilterFromFileCommandExecute);

            // Синхронизация файла с онлайн версией
            SynchronizeFilterFromExcellCommand = new LambdaCommand<string>(OnSynchronizeFilterFromExcellCommandExecute);

            // Выделить все фильтры
            SelectAllFiltersCommand = new LambdaCommand<bool?>(OnSeletAllFiltersCommandExecuted);

            // Открыть окно фильтра
            OpenFilterWindowCommand = new LambdaCommand<bool>(OnOpenFilterWindowCommandExecute);

            //Фильтр - Изменение выделения фильтра
            SelectionStatusChangedCommand = new LambdaCommand<bool?>(OnSelectionStatusChangedCommand);

            // Очистить все фильтры
            RemoveAllFiltersCommand = new LambdaCommand<ObservableCollection<FilterConfigurationModel>>(OnRemoveAllFiltersCommandExecuted);

            #endregion

            #region Инициализация фильтра

            // A missing file leaves the list empty. A locked file only raises a notice and also
            // leaves it empty.
            if(File.Exists(FilterFilePath))
            {
                var locked_file = new FileInfo(FilterFilePath);
                if(locked_file.IsLocked())
                {
                    Notifier.Show("File of filter was loked and not loaded, close process whit this file and try agane", NotifyType.Information);
                }
                else
                {
                    // The command's handler ignores the argument and reads FiltersFilePath, which
                    // holds the same value since it was set above. LoadFilterFromFile only awaits
                    // while the file is locked, so an unlocked file is normally read before
                    // Execute returns, and the status and subscriptions below see the loaded
                    // filters.
                    LoadFilterFromLocalFileCommand.Execute(FilterFilePath);
                }
            }

            #endregion

            // Three-state summary of FilterStatus: all enabled gives true, none enabled gives
            // false, and a mix gives null. For statuses {true, false} both checks find a match, so
            // the result is null. An empty list has no inactive filter and gives true.
            var any_filters_status_is_inactive =   Filters.Contains(f => !f.FilterStatus);
            var any_filters_status_is_active = Filters.Contains(f => f.FilterStatus);
            AllFiltersEnable = !any_filters_status_is_inactive
                ? true
                : !any_filters_status_is_active
                    ? false
                    : null;


            // Attached after loading, so the filters added by the load itself do not set
            // StateChanged.
            Filters.CollectionChanged += OnFilterOnPropertyChanged;

            // Only the filters present now are subscribed here. Filters added later by the add and
            // copy commands are subscribed where they are created.
            foreach(var filter in Filters)
            {
                filter.PropertyChanged += OnFilterOnPropertyChanged;
            }
        }

        /// <summary>Обработчик изменения данных фильтра</summary>
        private void OnFilterOnPropertyChanged(object Sender, NotifyCollectionChangedEventArgs E)
        {
            // Any add, remove or clear on Filters marks the state as changed.
            StateChanged = true;
        }

        /// <summary>Обработчик изменения данных фильтра</summary>
        private void OnFilterOnPropertyChanged(object Sender, PropertyChangedEventArgs Args)
        {
            // A property change on any subscribed filter, including FilterStatus updates from the
            // select-all toggle, marks the state as changed.
            StateChanged = true;
        }

        #region Commands

        // Добавление нового фильтра
        public ICommand AddNewEmptyFilterCommand { get; }

        // Удаление фильтра
        public ICommand DeleteFilterCommand { get; }

        // Локально Сохранить
        public ICommand LocalSaveFilterCommand { get; }

        // Сохранить
        public ICommand SaveFilterCommand { get; }

        // Копировать фильтр
        public ICommand CopyFilterCommand { get; }

        // Загрузка фильтра из последнего файла (локально)
        public ICommand LoadFilterFromLocalFileCommand { get; }

        // Загрузить фильтр из файла
        public ICommand LoadFilterFromFileCommand { get; }

        // Синхронизация файла с онлайн версией
        public ICommand SynchronizeFilterFromExcellCommand { get; }

        // Открыть окно фильтра
        public ICommand OpenFilterWindowCommand { get; }

        // Выделить все фильтры
        public ICommand SelectAllFiltersCommand { get; }

        // Фильтр - Изменение выделения фильтра
        public ICommand SelectionStatusChangedCommand { get; }

        // Очистить все фильтры
        public ICommand RemoveAllFiltersCommand { get; }

        // Сохранить все фильтры при закрытии
        public ICommand SaveOnCloseCommand { get; }

        #endregion

        #region OnSaveOnCloseCommandExecuted

        /// <summary>Алиас для обозначения сохранения фильтра</summary>
        private void OnSaveOnCloseCommandExecuted() => Save(FiltersFilePath, Filters, false);

        #endregion

        #region OnRemoveAllFiltersCommandExecuted

        /// <summary> Очистить все фильтры </summary>
        private void OnRemoveAllFiltersCommandExecuted(ObservableCollection<FilterConfigurationModel> filters)
        {
            // With nothing to remove, no prompt is shown.
            if(filters == null || filters.Count == 0)
                return;
            // The clear happens only inside the delegate handed to the notifier's button window,
            // so the list stays intact unless that delegate runs. Clearing raises
            // CollectionChanged and so sets StateChanged.
            Notifier.ShowButtonWindow(
                "Remove all filters?",
                "Remove all",
                delegate { filters.Clear(); },
                null,
                delegate { },
                null,
                TimeSpan.FromSeconds(10));
        }

        #endregion

        #region OnSeletAllFiltersCommandExecuted

        /// <summary>Обработчик Выделения/снятия выделения всех фильтров (toggleButton)</summary>
        private void OnSeletAllFiltersCommandExecuted(bool? state)
        {
            // The toggle's third (null) state is treated as off. Cycling the toggle from true to
            // null therefore disables every filter and sets the toggle to false.
            if(!state.HasValue)
            {
                state = false;
                AllFiltersEnable = false;
            }

            // Every filter gets the same status, so after this loop the toggle's value matches the
            // list.
            foreach(var filter in Filters)
                filter.FilterStatus = state.Value;
        }

        #endregion

        #region SelectionStatusChangedCommand

        /// <summary>Обработчик изменения статуса выделения одного фильтра</summary>
        private void OnSelectionStatusChangedCommand(bool? state)
        {
            // Keeps AllFiltersEnable in line after one filter's checkbox changes. A null state
            // carries no on/off information and is ignored.
            if(!state.HasValue)
                return;

            // A filter was switched off. If any other filter is still on, the list is mixed
            // (null); otherwise none are on (false). Example: three filters where one is unchecked
            // and two stay on gives null.
            if(!state.Value)
            {
                AllFiltersEnable = Filters.Contains(f => f.FilterStatus) ? null : false;
                return;
            }

            // A filter was switched on. If some are still off and the toggle currently shows a
            // definite true or false, it becomes mixed. If it is already null, it stays null.
            var any_filters_status_is_inactive = Filters.Contains(f => !f.FilterStatus);
            if(any_filters_status_is_inactive && AllFiltersEnable.HasValue)
            {
                AllFiltersEnable = null;
                return;
            }

            // Every filter is now on, so the toggle becomes true.
            if(!any_filters_status_is_inactive)
                AllFiltersEnable = true;
        }

        #endregion

        #region OnOpenFilterWindowCommandExecute

        /// <summary>
        /// When ShowDialog is true, the call blocks until the window closes. When it is false, the
        /// method returns right away.
        /// </summary>
        private void OnOpenFilterWindowCommandExecute(bool ShowDialog)
        {
            // Raising the change notification for Filters lets bindings re-read the list before
            // the window appears.
            OnPropertyChanged(nameof(Filters));
            var file = new FileInfo(FiltersFilePath);
            var window_title = $"Filter {file.GetFileNameWithoutExtension()}";
            // The title is built from the file name without extension. When a window with that
            // title is reported, no second one is opened.
            if(WindowCheck.ExistWindowInAppByTitle(window_title, true))
                return;
            var window = new FilterConfigurationWindow
            {
                DataContext = this,
                Title = window_title
            };

            if(ShowDialog)
                window.ShowDialog();
            else
                window.Show();
        }

        #endregion

        #region OnAddNewEmptyFilterCommandExecute

        /// <summary>Добавление нового пустого фильтра</summary>
        private void OnAddNewEmptyFilterCommandExecute()
        {
            // GetFilterId takes the last entry's ID plus one, or 1 for an empty list. For IDs [1,
            // 2, 5] the new filter gets 6.
            var filter = new FilterConfigurationModel
            {
                FilterID = GetFilterId()
            };
            filter.PropertyChanged += OnFilterOnPropertyChanged;
            Filters.Add(filter);
            // Reruns the search so the new row appears or stays hidden according to the current
            // search text.
            OnFindRowOnChanged();
        }

        #endregion

        #region OnDeleteFilterCommandExecute

        /// <summary>Удаление Фильтра</summary>
        private void OnDeleteFilterCommandExecute(int Id)
        {
            // ID 0 is never deleted. CanDeleteFilterCommandExecute also rejects 0 and negatives.
            if(Id == 0)
                return;

            // When several filters share an ID, only the first one found is removed. An unknown ID
            // does nothing.
            var filter = Filters.FirstOrDefault(f => f.FilterID == Id);
            if(filter == null)
                return;

            RemoveFilter(filter);
        }

        /// <summary>Возможно ли удаление</summary>
        private bool CanDeleteFilterCommandExecute(int Id) => Id > 0;

        #region private void RemoveFilter(FilterConfigurationModel filter)

        /// <summary>Удаление фильтра</summary>
        /// <param name="filter">удаляемый фильтр</param>
        private void RemoveFilter(FilterConfigurationModel filter) => Filters.Remove(filter);

        #endregion

        #region private void RemoveFilters(IEnumerable<FilterConfigurationModel> filters)

        /// <summary>Удаление фильтров</summary>
        /// <param name="filters">удаляемые фильтры</param>
        private void RemoveFilters(IEnumerable<FilterConfigurationModel> filters)
        {
            // Counts only filters that were actually present. For 1 the message reads "1 filter",
            // for 3 it reads "3 filters", and for 0 nothing is shown.
            var count = 0;
            foreach(var filter in filters)
                if(Filters.Remove(filter))
                    count++;
            if(count > 0)
                Notifier.Show($"{count} filter{(count > 1 ? "s" : string.Empty)} is successfully removed", NotifyType.Success);
        }

        #endregion

        #endregion

        #region OnLocalSaveFilterCommandExecute

        /// <summary>Локальное сохранение фильтра</summary>
        private void OnLocalSaveFilterCommandExecute(ObservableCollection<FilterConfigurationModel> filters) => OnSaveFilterCommandExecute(filters, true);

        #endregion

        #region OnSaveFilterCommandExecute
        /// <summary>Сохранение фильтра</summary>
        private void OnSaveFilterCommandExecute(ObservableCollection<FilterConfigurationModel> filters) => OnSaveFilterCommandExecute(filters, false);

        /// <summary>Сохранение фильтра</summary>
        private void OnSaveFilterCommandExecute(ObservableCollection<FilterConfigurationModel> filters, bool isLocal = false)
        {
            // A local save writes straight to FiltersFilePath. Otherwise a save dialog picks the
            // target, with a default name made of "MyFilters " and the current short date.
            var filePath = FiltersFilePath;
            if(!isLocal)
            {
                var dialog = new VistaSaveFileDialog
                {
                    AddExtension = true,
                    DefaultExt = ".filter",
                    Filter = "Filter files (*.filter)|*.filter|Task files (*.TaskFilter)|*.TaskFilter",
                    FileName = "MyFilters " + DateTime.Now.ToShortDateString(),
                    InitialDirectory = "",
                };
                // Cancelling the dialog saves nothing.
                if(dialog.ShowDialog() != true)
                    return;
                filePath = dialog.FileName;
            }

            // A null list saves nothing, even after a file name was chosen in the dialog.
            if(filters == null)
                return;
            // Save is called with notify left true, so a progress bar is shown while writing.
            Save(filePath, filters);
        }

        #endregion

        #region OnLoadFilterFromLocalFileCommandExecute

        /// <summary>Загрузка фильтра из последнего файла (локально)</summary>
        private void OnLoadFilterFromLocalFileCommandExecute() => LoadFilterFromFileCommandExecute(FiltersFilePath, true);

        #endregion

        #region LoadFilterFromFileCommandExecute
        /// <summary> Загрузить фильтр из файла</summary>
        private void LoadFilterFromFileCommandExecute() => LoadFilterFromFileCommandExecute(null);

        /// <summary> Загрузить фильтр из файла</summary>
        private void LoadFilterFromFileCommandExecute(string filePath, bool isLocal = false)
        {

            // A local load uses the given path. Otherwise an open dialog starting in the
            // application directory supplies it, and cancelling loads nothing.
            if(!isLocal)
            {
                var dialog = new VistaOpenFileDialog
                {
                    Filter = "(*.filter)|*.filter|(*.TaskFilter)|*.TaskFilter",
                    InitialDirectory = CurrentDirectory + "\\"
                };
                if(dialog.ShowDialog() != true)
                    return;
                filePath = dialog.FileName;
            }

            // Loaded filters are merged into the current list rather than replacing it.
            LoadFilterFromFile(filePath);
        }

        /// <summary> Возможно ли выполнить команду </summary>
        private bool CanLoadFilterFromFileCommandExecuted() => true;
        #endregion

        #region OnCopyFilterCommandExecute

        /// <summary>Дублирование фильтра</summary>
        private void OnCopyFilterCommandExecute(FilterConfigurationModel filter)
        {
            // A null selection copies nothing. CanCopyFilterCommandExecute disables the command in
            // that case.
            if(filter == null)
                return;
            var clone = filter.Clone();
            // Same numbering rule as GetFilterId: the last entry's ID plus one. For IDs [3, 7] the
            // copy gets 8.
            clone.FilterID = Filters.Count == 0 ? 1 : Filters[Filters.Count - 1].FilterID + 1;
            // The copy is subscribed like a newly added filter, so later edits to it set
            // StateChanged.
            clone.PropertyChanged += OnFilterOnPropertyChanged;
            Filters.Add(clone);
        }

        /// <summary>Возможно ли дублирование фильтра</summary>
        private bool CanCopyFilterCommandExecute(FilterConfigurationModel filter) => filter != null;

        #endregion

        #region OnSynchronizeFilterFromExcellCommandExecute

        /// <summary>Синхронизация файла с онлайн версией</summary>
        private async void OnSynchronizeFilterFromExcellCommandExecute(string filePath = null)
        {
            // Формирования списка пустых фильтров
            if(string.IsNullOrWhiteSpace(filePath))
            {
                // Without a path argument the user picks an .xlsx file. Cancelling ends the
                // command with no change.
                var dialog = new VistaOpenFileDialog
                {
                    Filter = "(.xlsx)|*.xlsx",
                    InitialDirectory = CurrentDirectory + "\\"
                };
                if(dialog.ShowDialog() != true)
                    return;
                filePath = dialog.FileName;
            }

            var excel_document_reader = new FilterExcelDocumentReader();

            // Totals new filters across all groups returned by the reader. It is read only after
            // the awaited task finishes.
            var count = 0;
            // Загрузка онлайн версии в словарь
            using(var progress = Notifier.ShowProgressBar("Load document", false, true))
            {
                try
                {
                    // The read and merge run off the UI thread. MergeFilterModels sends each
                    // Filters.Add back through the dispatcher. progress.Cancel is passed to
                    // Task.Run.
                    await Task.Run(() =>
                    {
                        // The result is iterated as key/value pairs. Each Value is one group of
                        // filters, and the groups are merged in the reader's order.
                        var model = excel_document_reader.Read(filePath, progress);
                        progress.Report((null, "Synchronize current filter", "Syncronize", null));
                        foreach(var filters_by_source in model)
                        {
                            count += MergeFilterModels(filters_by_source.Value);
                        }
                    }, progress.Cancel);
                    // For example, 3 gives "Was added 3 filters", while 0 or 1 gives the singular
                    // word.
                    var postfix = count > 1 ? "s" : string.Empty;
                    Notifier.Show($"Was added {count} filter{postfix}", NotifyType.Information);
                    // After a successful merge the list is written to FiltersFilePath, even when
                    // no filter was added.
                    OnLocalSaveFilterCommandExecute(Filters);
                    OnFindRowOnChanged();
                }
                catch(Exception e)
                {
                    // On failure the error is shown and no save happens. The search is still
                    // refreshed, so filters merged before the error appear in the list.
                    Notifier.Show(e.Message, NotifyType.Error, "Synchronize filters");
                    OnFindRowOnChanged();
                }
            }
        }

        #region private int MergeFilterModels(IEnumerable<FilterConfigurationModel> model)

        /// <summary>
        /// Each incoming filter is compared with every current one, and the first match skips it.
        /// Non-matching filters are added and counted. Each add finishes before the next
        /// comparison, so two identical incoming records add only one filter. Example: incoming [A,
        /// A, B] against an empty list adds A and B and returns 2.
        /// </summary>
        private int MergeFilterModels(IEnumerable<FilterConfigurationModel> model)
        {
            var count = 0;
            foreach(var filter in model)
            {
                var equals = false;
                foreach(var current_filter in Filters)
                {
                    if(!CheckFiltersForEquals(current_filter, filter))
                        continue;
                    equals = true;
                    break;
                }
                if(equals)
                    continue;

                count++;

                // Dispatcher.Invoke runs the add on the UI thread and waits for it. When called
                // from the UI thread, as in LoadFilterFromFile, it runs inline.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    UpdateFilterCollection(filter);
                });
            }

            // The number of filters actually added, not the number received.
            return count;
        }

        #region private void UpdateFilterCollection(FilterConfigurationModel filter)

        private void UpdateFilterCollection(FilterConfigurationModel filter)
        {
            // Whatever ID the incoming record carried is replaced by the next free one.
            filter.FilterID = GetFilterId();
            Filters.Add(filter);
        }

        #endregion

        /// <summary>
        /// Filters count as equal when all listed fields match. FilterID, FilterStatus and
        /// FaultDate are not compared, so a reloaded record that differs only in ID or enabled
        /// status is skipped. FlightPhase is read on both sides without a null check, so both
        /// records need one once the comparison reaches it.
        /// </summary>
        private bool CheckFiltersForEquals(FilterConfigurationModel template, FilterConfigurationModel Model)
        {
            return template.ATACode == Model.ATACode &&
                template.Departure == Model.Departure &&
                template.Destination == Model.Destination &&
                template.FaultID == Model.FaultID &&
                template.EndTime == Model.EndTime &&

                template.FaultLegID == Model.FaultLegID &&
                template.FaultState == Model.FaultState &&
                template.FaultTime == Model.FaultTime &&
                template.FlightNo == Model.FlightNo &&
                template.MSName == Model.MSName &&
                template.FlightPhase.Departure == Model.FlightPhase.Departure &&
                template.FlightPhase.Approach == Model.FlightPhase.Approach &&
                template.FlightPhase.Cruise == Model.FlightPhase.Cruise &&
                template.FlightPhase.GateArrival == Model.FlightPhase.GateArrival &&
                template.FlightPhase.GateDeparture == Model.FlightPhase.GateDeparture &&
                template.FlightPhase.InitialTakeOff == Model.FlightPhase.InitialTakeOff &&
                template.FlightPhase.Landing == Model.FlightPhase.Landing &&
                template.FlightPhase.TakeOff == Model.FlightPhase.TakeOff &&
                template.FlightPhase.TaxiIn == Model.FlightPhase.TaxiIn &&
                template.FlightPhase.TaxiOut == Model.FlightPhase.TaxiOut &&
                template.OriginSTName == Model.OriginSTName &&
                template.StartTime == Model.StartTime &&
                template.TroubleShutingText == Model.TroubleShutingText &&
                template.Description == Model.Description;
        }

        #endregion
        #endregion

        #region private void OnFindRowOnChanged()

        /// <summary>Обработчик изменений условий поиска</summary>
        private void OnFindRowOnChanged()
        {
            // An empty or whitespace search shows Filters itself, the same instance, so edits and
            // additions appear directly.
            if(FindString.IsNullOrWhiteSpace())
            {
                FiltredList = Filters;
                return;
            }

            // Fields whose FindBy flag is set are tried in a fixed order. The if/else chains and
            // continue statements add each filter at most once, on its first matching field.
            // Regular.FindString receives the lowered search text first and the field text second.
            var list = new ObservableCollection<FilterConfigurationModel>();
            foreach(var m in Filters)
            {
                // The ID is matched as its decimal text, not lowered.
                if(FindByFilterID)
                    if(Regular.FindString(FindString.ToLower(), m.FilterID.ToString()))
                    {
                        list.Add(m);
                        continue;
                    }

                // Filters without a leg ID are never matched by this field.
                if(FindByLeg)
                    if(m.FaultLegID.HasValue)
                        if(Regular.FindString(FindString.ToLower(), m.FaultLegID.ToString()))
                        {
                            list.Add(m);
                            continue;
                        }

                // The date is matched in the current culture's short date format, so the same
                // search text can match differently under another culture.
                if(FindByFaultDate)
                    if(m.FaultDate.HasValue)
                        if(Regular.FindString(FindString.ToLower(), m.FaultDate.Value.ToShortDateString()))
                        {
                            list.Add(m);
                            continue;
                        }

                // The time is matched as text in the "g" format.
                if(FindByFaultTime)
                    if(m.FaultTime.HasValue)
                        if(Regular.FindString(FindString.ToLower(), m.FaultTime.Value.ToString("g")))
                        {
                            list.Add(m);
                            continue;
                        }

                // Text fields such as this one are lowered before matching. Number, date and time
                // fields are matched as formatted.
                if(FindByFlightNo && m.FlightNo.IsNotNullOrWhiteSpace() && Regular.FindString(FindString.ToLower(), m.FlightNo.ToLower()))
                    list.Add(m);
                else
                {

                    // Start and end times use their default ToString text.
                    if(FindByStartTime)
                        if(m.StartTime.HasValue)
                            if(Regular.FindString(FindString.ToLower(), m.StartTime.Value.ToString()))
                            {
                                list.Add(m);
                                continue;
                            }

                    if(FindByEndTime)
                        if(m.EndTime.HasValue)
                            if(Regular.FindString(FindString.ToLower(), m.EndTime.Value.ToString()))
                            {
                                list.Add(m);
                                continue;
                            }

                    if(FindByDeparture && m.Departure.IsNotNullOrWhiteSpace() && Regular.FindString(FindString.ToLower(), m.Departure.ToLower()))
                        list.Add(m);
                    else if(FindByDestination && m.Destination.IsNotNullOrWhiteSpace() && Regular.FindString(FindString.ToLower(), m.Destination.ToLower()))
                        list.Add(m);
                    else if(FindByMSName && m.MSName.IsNotNullOrWhiteSpace() && Regular.FindString(FindString.ToLower(), m.MSName.ToLower()))
                        list.Add(m);
                    else if(FindByATACode && m.ATACode.IsNotNullOrWhiteSpace() && Regular.FindString(FindString.ToLower(), m.ATACode.ToLower()))
                        list.Add(m);
                    else
                    {
                        // Filters without a fault ID are never matched by this field.
                        if(FindByFaultID)
                            if(m.FaultID.HasValue)
                                if(Regular.FindString(FindString.ToLower(), m.FaultID.ToString()))
                                {
                                    list.Add(m);
                                    continue;
                                }

                        if(FindByTroubleShutingText && m.TroubleShutingText.IsNotNullOrWhiteSpace() && Regular.FindString(FindString.ToLower(), m.TroubleShutingText.ToLower())) list.Add(m);
                        else
                        {

                            // The state is matched as its lowered text.
                            if(FindByFaultState)
                                if(m.FaultState.HasValue)
                                    if(Regular.FindString(FindString.ToLower(), m.FaultState.ToString().ToLower()))
                                    {
                                        list.Add(m);
                                        continue;
                                    }

                            // The phase is matched against the text returned by GetActivePhases. A
                            // filter without FlightPhase is never matched by this field.
                            if(FindByFlightPhase && m.FlightPhase != null && Regular.FindString(FindString.ToLower(), m.FlightPhase.GetActivePhases())) list.Add(m);
                            else if(FindByOriginSTName && m.OriginSTName.IsNotNullOrWhiteSpace() && Regular.FindString(FindString.ToLower(), m.OriginSTName.ToLower())) list.Add(m);
                            else if(FindByFilterStatus)
                            {
                                // The status is matched as "1" for enabled and "0" for disabled,
                                // so searching "1" with this flag set lists enabled filters.
                                if(Regular.FindString(FindString.ToLower(), m.FilterStatus ? "1" : "0"))
                                    list.Add(m);
                                continue;
                            }
                        }
                    }
                }
            }

            FiltredList = list.Count == 0 ? new ObservableCollection<FilterConfigurationModel>() : list;
        }

        #endregion


        /// <summary>Сохранение фильтра в файл</summary>
        public void Save(string FileName, ObservableCollection<FilterConfigurationModel> filters, bool notify = true)
        {
            // A missing target directory is created before writing.
            var file = new FileInfo(FileName);
            if(!Directory.Exists(file.Directory?.FullName))
                Directory.CreateDirectory(file.Directory.FullName);

            // With notify set, a progress bar stays open until serialization finishes and is
            // disposed afterwards.
            if(notify)
            {
                using(Notifier.ShowProgressBar("Save filters"))
                    Serialize(FileName);
            }
            else
                Serialize(FileName);
        }

        /// <summary>Сериализация фильтра</summary>
        /// <param name="FileName">Имя файла для записи</param>
        private void Serialize(string FileName)
        {
            try
            {
                // This view model is written as a whole, including Description, Filters and the
                // FindBy flags. Members marked XmlIgnore are kept out of the file.
                XmlSerializer<FilterConfigurationWindowViewModel>.Serialize(FileName, this);
            }
            catch
            {
                // Any write failure is reported to the user and not thrown, so callers continue as
                // if the save had happened.
                Notifier.Show("Error to save file \n" + FileName, NotifyType.Error);
            }
        }

        /// <summary>Загрузка фильтра из файла</summary>
        /// <param name="FileName">Имя файла</param>
        /// <param name="exception_count">Количество предыдущих попыток загрузки</param>
        public async void LoadFilterFromFile(string FileName, int exception_count = 0)
        {
            var file = new FileInfo(FileName);


            // The log entry is created on the UI thread. The error path below records its failure
            // on this same entry.
            var log_item = Application.Current.Dispatcher.Invoke(() => Log.Pool["Main"].Add($"Filter configuration initializing {file.Name}", LogType.Information));

            // A missing file only leaves the initializing log entry behind.
            if(!File.Exists(FileName))
                return;

            try
            {
                // Waits up to 100 × 300 ms = 30 s for the file to unlock, then reads anyway.
                for(var i = 0; i < 100 && file.IsLocked(); i++)
                    await Task.Delay(300);

                // The file is read into a separate object. Only its Description and Filters are
                // taken over, and its FindBy flags are ignored.
                XmlSerializer<FilterConfigurationWindowViewModel>.Deserialize(FileName, out var settings);
                Description = settings.Description;
                // Loaded filters are merged, so records already in the list are skipped and new
                // ones get fresh IDs.
                MergeFilterModels(settings.Filters);
                OnFindRowOnChanged();
            }
            catch(IOException e)
            {
                // IO failures retry with a raised counter. Starting from 0 this gives eleven reads
                // before the error notice. The retry is not awaited, so this call returns once the
                // retry reaches its first wait.
                if(exception_count < 10)
                    LoadFilterFromFile(FileName, exception_count + 1);
                else
                    Notifier.Show(e.Message, NotifyType.Error, $"Load filter configuration {file.Name}");
            }
            catch(Exception e)
            {

                // Other errors are written to the start entry, and to an entry under it keyed by
                // the initializing text, which is added when missing. The exception is attached
                // there, and the message is also shown to the user.
                log_item.Value = $"Error to read file filter configuration: {e.Message}";
                var log_item2 = !log_item.Contains(k => k.Value == $"Filter configuration initializing {file.Name}")
                    ? log_item.Add(DateTime.Now, $"Filter configuration initializing {file.Name}", LogType.Error)
                    : log_item[$"Filter configuration initializing {file.Name}"];
                log_item2.Message = $"Error to read file setting configuration: {e.Message}";
                log_item2.Data = e;
                Notifier.Show(e.Message, NotifyType.Error, $"Load filter configuration {file.Name}");
            }

        }


        /// <summary>Переименовать файл фильтров</summary>
        public bool RenameFilterFile(string new_name)
        {
            try
            {
                // The file keeps its extension and directory. Renaming "a.filter" to "b" gives
                // "b.filter". A missing file returns false without a notice.
                var info = new FileInfo(FiltersFilePath);
                if(!info.Exists)
                    return false;
                var ext = info.Extension;
                info.MoveTo(Path.Combine(info.Directory.FullName, new_name + ext));
                // MoveTo repoints the FileInfo to the new path, so later saves and loads use the
                // renamed file.
                FiltersFilePath = info.FullName;
                return true;
            }
            catch(Exception)
            {
                Notifier.Show("Can`t access to file", NotifyType.Warning);
                return false;
            }
        }

        /// <summary>Удалить файл фильтров</summary>
        public void DeleteFilterFile()
        {
            try
            {
                // Only the file on disk is removed. The filters in memory and FiltersFilePath stay
                // as they are.
                if(File.Exists(FiltersFilePath))
                    File.Delete(FiltersFilePath);
            }
            catch(Exception)
            {
                Notifier.Show("Can`t access to file", NotifyType.Warning);
            }

        }



        /// <summary>
        /// The next ID is one above the last entry's ID, not above the largest. For IDs [4, 2] the
        /// result is 3, and for an empty list it is 1.
        /// </summary>
        private int GetFilterId() => Filters.Count == 0 ? 1 : Filters.Last().FilterID + 1;

        /// <summary>
        /// The application's base directory, used as the starting folder of the open dialogs.
        /// </summary>
        private static string CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
    }
}
