/*
 * Shows the scheduled maintenance tasks for one ATA entry. The constructor stores the task info,
 * builds a window title and takes the grouped task list from SortData. It then wires up two
 * commands. The first opens a modal window bound to this view model. The second opens a non-modal
 * window showing the task list of one GroupAtaTaskData. Both commands do nothing when a window
 * with the same title is already open, so each title acts as the key that prevents duplicate
 * windows. GroupAtaTaskData pairs a task number with the tasks filed under it.
 */
using System.Collections.Generic;
using System.Windows.Input;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.Tasks;
using ReleaseCMS.DEMO.Service.Implementations.Task;
using ReleaseCMS.DEMO.Views.Tasks.ATA;
using ReleaseCMS.DEMO.Views.Tasks.Data;

namespace ReleaseCMS.DEMO.ViewModels.Tasks
{
    public class TaskAtaDataViewModel : MathCore.ViewModels.ViewModel
    {
        public TaskAtaDataViewModel() : base(true) { }

        public TaskAtaDataViewModel(BstoAtaTask_info TasksData) : base(true)
        {
            this.TasksData = TasksData;

            // This title is also the key that OnOpenTasksDataCommandExecuted checks for an
            // existing window.
            Title = $"Ata tasks data window: {TasksData.ATA} - {TasksData.SystemName}";

            SortedTasksList = TasksData.Tasks.SortData();


            OpenAtaTaskWindowCommand = new FendeVel.Utilities.Commands.LambdaCommand(OnOpenTasksDataCommandExecuted);
            OpenTasksDataWindowCommand = new FendeVel.Utilities.Commands.LambdaCommand<GroupAtaTaskData>(OnOpenTasksDataWindowCommandExecuted);
        }

        #region Title : string - Titulo окна

        /// <summary>Titulo окна</summary>
        private string _Title;
        /// <summary>Titulo окна</summary>
        public string Title
        {
            get => _Title;
            set => Set(ref _Title, value);
        }

        #endregion

        #region TasksData : BstoAtaTask_info - Детали Типовой задачи по ATA

        /// <summary>Детали Типовой задачи по ATA</summary>
        private BstoAtaTask_info _TasksData;

        /// <summary>Детали Типовой задачи по ATA</summary>
        public BstoAtaTask_info TasksData { get => _TasksData; set => Set(ref _TasksData, value); }

        #endregion

        #region SortedTasksList : IEnumerable<GroupAtaTaskData> - Список задач отсортированных по порядку работ

        /// <summary>Список задач отсортированных по порядку работ</summary>
        private IEnumerable<GroupAtaTaskData> _SortedTasksList;

        /// <summary>Список задач отсортированных по порядку работ</summary>
        public IEnumerable<GroupAtaTaskData> SortedTasksList { get => _SortedTasksList; set => Set(ref _SortedTasksList, value); }

        #endregion

        #region Commands

        #region OpenAtaTaskWindowCommand : ICommand - Открыть окно с задачей по ATA

        public ICommand OpenAtaTaskWindowCommand { get; }

        private void OnOpenTasksDataCommandExecuted()
        {
            // Returns early when a window with this exact title is already open.
            if (WindowCheck.ExistWindowInAppByTitle(Title)) return;
            var old_window = new AtaTasksDataWindow { DataContext = this };
            // ShowDialog blocks until the user closes the window.
            old_window.ShowDialog();
        }
        #endregion

        #region OpenTasksDataWindowCommand : ICommand - Открыть окно с данными задачи по ATA

        public ICommand OpenTasksDataWindowCommand { get; }

        private void OnOpenTasksDataWindowCommandExecuted(GroupAtaTaskData p)
        {
            // A null group passed as the command parameter is ignored.
            if (p == null) return;

            // For ATA "29" and task number "A1", the title is "ATA 29: A1", and it is used as the
            // duplicate-window key.
            var window_title = $"ATA {TasksData.ATA}: {p.TaskNo}";

            if (WindowCheck.ExistWindowInAppByTitle(window_title)) return;

            // Opens a non-modal window whose DataContext is the group's task list rather than this
            // view model.
            new DataTasksWindow() { DataContext = p.Tasks, Title = window_title }.Show();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Groups the scheduled maintenance records that share one task number.
    /// </summary>
    public class GroupAtaTaskData
    {
        public string TaskNo { get; }

        /// <summary>
        /// The list is created with the object and is never null; the name-only constructor leaves
        /// it empty.
        /// </summary>
        public List<ScheduledMaintenanceData> Tasks { get; } = new List<ScheduledMaintenanceData>();

        public GroupAtaTaskData(string TaskNo, IEnumerable<ScheduledMaintenanceData> Tasks)
        {
            this.TaskNo = TaskNo;
            // AddRange throws ArgumentNullException when the Tasks sequence passed in is null.
            this.Tasks.AddRange(Tasks);
        }

        public GroupAtaTaskData(string TaskNo, ScheduledMaintenanceData Task)
        {
            this.TaskNo = TaskNo;
            this.Tasks.Add(Task);
        }
        public GroupAtaTaskData(string TaskNo) => this.TaskNo = TaskNo;
    }

}
