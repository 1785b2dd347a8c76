/*
 * A named fault filter backed by a file, whose last results stay cached until the filter changes.
 * Construction checks the name and builds the filter configuration from the file path
 * TaskFiltersDirectoryPath/Name.TaskFilter. It then subscribes to the filter's property changes
 * and to changes in its Filters collection. EnableFilter runs the filter over a set of faults,
 * stores the result, the count and HaveFaults, and sets Initialized. Setting Initialized raises
 * OnInitialized. Any later edit to the filter calls DropTask, which puts all of these back into
 * the unchecked state. Rename, delete and save pass their work on to the filter configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MathCore.ViewModels;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Filter;
using ReleaseCMS.DEMO.Properties;
using ReleaseCMS.DEMO.ViewModels.Faults;
using ReleaseCMS.DEMO.ViewModels.Filter;

using FendeVel.Utilities.WPF.Notifications;

using Task = System.Threading.Tasks.Task;

namespace ReleaseCMS.DEMO.ViewModels.Tasks
{
    public class TaskFilter : ViewModel
    {
        /// <summary>
        /// Read once when the type is initialised, so later changes to this setting do not affect
        /// existing paths.
        /// </summary>
        public static readonly string TaskFiltersStandardPath = Settings.Default.TaskFiltersDirectoryPath;

        public static readonly string FileExtension = ".TaskFilter";

        private string _Name;
        public string Name { get => _Name; set => Set(ref _Name, value); }

        private FilterConfigurationWindowViewModel _Filter;
        public FilterConfigurationWindowViewModel Filter { get => _Filter; set => Set(ref _Filter, value); }

        /// <summary>
        /// Raised on every assignment to Initialized, both true and false, even when the value
        /// stays the same.
        /// </summary>
        public event Action OnInitialized;

        private int _LastCheckFaultsCount;
        public int LastCheckFaultsCount { get => _LastCheckFaultsCount; set => Set(ref _LastCheckFaultsCount, value); }

        private IEnumerable<FaultComplexInfo> _FiltredFaults = [];
        /// <summary>Последние проверенные отказы</summary>
        public IEnumerable<FaultComplexInfo> FiltredFaults { get => _FiltredFaults; set => Set(ref _FiltredFaults, value); }

        private bool _Initialized;
        public bool Initialized
        {
            get => _Initialized;
            set
            {
                Set(ref _Initialized, value);
                OnInitialized?.Invoke();
            }
        }

        private bool _IsProcessStart;
        public bool IsProcessStart { get => _IsProcessStart; set => Set(ref _IsProcessStart, value); }

        /// <summary>
        /// null means no check has run since the last filter change; true or false gives the result
        /// of the last check.
        /// </summary>
        private bool? _HaveFaults;
        public bool? HaveFaults { get => _HaveFaults; set => Set(ref _HaveFaults, value); }

        public TaskFilter(string name) : base(true) => InitFilter(name);

        private void InitFilter(string name)
        {
            // IsNullOrWhiteSpace also covers null, so a blank name throws ArgumentNullException as
            // well.
            if (name is null || string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name), "Name can`t be NULL or Empty");

            Name = name;

            // Name must be set first, because GetFullName builds the path from it.
            Filter = new(GetFullName());

            Filter.PropertyChanged += FilterChanged;

            // Both subscriptions send edits to DropTask, which discards stale results.
            Filter.Filters.CollectionChanged += FilterChanged;
        }

        private string GetFullName() => Path.Combine(TaskFiltersStandardPath, Name + FileExtension);

        public bool Rename(string new_name)
        {
            try
            {
                var old_name = Name;
                Name = new_name;

                // When the file rename reports false, the previous Name is restored.
                if (Filter.RenameFilterFile(new_name)) return true;

                Name = old_name;

                return false;
            }
            catch (Exception e) { Notifier.Show("Error: " + e.Message, NotifyType.Error); return false; }
        }

        public void DeleteFilterFile() => Filter.DeleteFilterFile();

        public async Task EnableFilter([MathCore.Annotations.NotNull] IEnumerable<FaultComplexInfo> faults, CancellationToken cancel = default)
        {
            IsProcessStart = true;
            try
            {
                // The finally block clears IsProcessStart even on cancellation or failure; in that
                // case the lines below do not run, and the earlier results are kept.
                FiltredFaults = await FaultsFilter.GetFiltredFaultsAsync(faults, Filter, cancel);
            }
            finally
            {
                IsProcessStart = false;
            }

            // For example, 3 matching faults give a count of 3 and HaveFaults true, while 0
            // matching faults give HaveFaults false.
            LastCheckFaultsCount = FiltredFaults.Count();

            HaveFaults = LastCheckFaultsCount > 0;

            // Set last, so that OnInitialized handlers see the count and HaveFaults already
            // updated.
            Initialized = true;
        }

        public void OpenTaskResultWindow()
        {
            var window_title = $"Faults by TaskFilter - {Name}";

            // The title doubles as the guard against opening the same result window twice.
            if(WindowCheck.ExistWindowInAppByTitle(window_title)) return;

            var vm = new FaultsViewModel(FiltredFaults, window_title);
            vm.OpenFilterFaultsWindow.Execute(null);
        }

        public void SaveTaskFile() => Filter.Save(Filter.FiltersFilePath, Filter.Filters);

        #region Events Handlers

        /// <summary>
        /// There are two overloads because property-change events and collection-change events use
        /// different argument types.
        /// </summary>
        private void FilterChanged(object Sender, System.ComponentModel.PropertyChangedEventArgs PropertyChangedEventArgs) => DropTask();

        private void FilterChanged(object Sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs E) => DropTask();

        #endregion

        private void DropTask()
        {
            // This also raises OnInitialized, so listeners learn that the cached results were
            // dropped.
            Initialized = false;
            HaveFaults = null;
            LastCheckFaultsCount = 0;
            FiltredFaults = [];
        }
    }
}
