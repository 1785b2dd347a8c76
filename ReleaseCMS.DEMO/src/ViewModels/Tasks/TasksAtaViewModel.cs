/*
 * Backs the tasks area for one set of faults and a script file name. The full constructor stores
 * both, loads the task list from ITaskService (an empty array if the service is missing) and
 * builds three commands. One hands opening the task database window to the service; the other two
 * build a TaskFiltersViewModel or ChecksViewModel from the stored faults and script name and open
 * its window. While either is built, TasksIsInitialize or CheckIsInitialize is false and a
 * progress notification shows, and the flag returns to true when building ends or is cancelled.
 */
using System.Windows;
using System.Windows.Input;

using MathCore.ViewModels;
using Microsoft.Extensions.DependencyInjection;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Tasks;
using ReleaseCMS.DEMO.Classes.Checks;
using ReleaseCMS.DEMO.Service.Interfaces.Task;
using ReleaseCMS.DEMO.ViewModels.Checks;
using ReleaseCMS.DEMO.ViewModels.Reports;
using ReleaseCMS.DEMO.Views.Checks;
using ReleaseCMS.DEMO.Views.Tasks;

using FendeVel.Utilities.Commands;
using FendeVel.Utilities.WPF.Notifications;

using Notification.Wpf.Classes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

namespace ReleaseCMS.DEMO.ViewModels.Tasks;

/// <summary>Задачи BSTO ATA</summary>
public class TasksAtaViewModel : ViewModel
{
    private readonly string _ScriptFileName;

    /// <summary>
    /// False only while OnOpenChecksWindowCommandExecuted builds its view-model.
    /// </summary>
    private bool _CheckIsInitialize;
    
    /// <summary>
    /// False only while OnOpenTaskFiltersWindowExecuted builds its view-model.
    /// </summary>
    private bool _TasksIsInitialize;

    /// <summary>
    /// Passed unchanged to the filters and checks view-models; empty when the parameterless
    /// constructor is used.
    /// </summary>
    private readonly IEnumerable<FaultComplexInfo> _Faults = Array.Empty<FaultComplexInfo>();

    private BstoAtaTask_info[] _Tasks = Array.Empty<BstoAtaTask_info>();
    /// <summary>Задачи BSTO ATA</summary>
    public BstoAtaTask_info[] Tasks { get => _Tasks; set => Set(ref _Tasks, value); }


    private string _Title = "TASKS";
    /// <summary>Заголовок окна</summary>
    public string Title { get => _Title; set => Set(ref _Title, value); }
    /// <summary>Check Is Initialize</summary>
    public bool CheckIsInitialize { get => _CheckIsInitialize; set => Set(ref _CheckIsInitialize, value); }
    /// <summary>Tasks Is Initialize</summary>
    public bool TasksIsInitialize { get => _TasksIsInitialize; set => Set(ref _TasksIsInitialize, value); }

    /// <summary>Команда открытия окна задач BSTO ATA</summary>
    public ICommand OpenTaskAtaDataBaseWindow { get; }
    /// <summary>Родительский класс задач</summary>
    public TasksAtaViewModel() : base(true)
    {
    }
    /// <summary>Родительский класс задач</summary>
    /// <param name="faults"></param>
    /// <param name="ScriptFileName"></param>
    public TasksAtaViewModel(IEnumerable<FaultComplexInfo> faults, string ScriptFileName) : base(true)
    {
        // Only this constructor assigns the commands; with the parameterless one they stay null
        // and Tasks stays empty.
        _Faults = faults;
        _ScriptFileName = ScriptFileName;

        // ToArray takes a snapshot once here; later changes in the service are not seen unless
        // Tasks is reassigned.
        Tasks = App.Services.GetService<ITaskService>()?.Tasks.ToArray() ?? Array.Empty<BstoAtaTask_info>();

        OpenTaskAtaDataBaseWindow = new LambdaCommand(OnOpenTaskAtaWindowExecuted);
        OpenTaskFiltersWindow = new LambdaCommand(OnOpenTaskFiltersWindowExecuted);
        OpenChecksWindowCommand = new LambdaCommand(OnOpenChecksWindowCommandExecuted);

        CheckIsInitialize = true;
        TasksIsInitialize = true;
    }

    /// <summary>Метод открытия окна задач BSTO ATA</summary>
    private void OnOpenTaskAtaWindowExecuted()
    {
        // Uses this view-model's Title ("TASKS" by default) to skip opening when a window with
        // that title is already open.
        if (WindowCheck.ExistWindowInAppByTitle(Title))
            return;


        App.Services.GetService<ITaskService>()?.OnOpenTaskDataBaseWindow();
    }



    public ICommand OpenTaskFiltersWindow { get; }
    private async void OnOpenTaskFiltersWindowExecuted()
    {
        TasksIsInitialize = false;

        TaskFiltersViewModel task = null;

        // using var keeps the progress notification until the method ends, which is after the
        // filters window has been opened.
        using var progress =
            Notifier.ShowProgressBar("Initialize Tasks");

        //NOTE: Возможно это замедлит процесс, но зато предоставит некоторое окно со статусом инициализации
        await Task.Yield();

        // The Yield above lets the dispatcher draw the progress bar first; the method then resumes
        // on the captured UI context, so the constructor runs there.
        try
        {
            task = new TaskFiltersViewModel(_Faults, _ScriptFileName);
        }
        catch (OperationCanceledException)
        {
            // Only cancellation is handled here: the flag is restored and no window is opened.
            Notifier.Show("Operation was cancelled", NotifyType.Warning);

            TasksIsInitialize = true;

            return;
        }

        TasksIsInitialize = true;
 
        // Dispatcher.Invoke runs the open synchronously on the UI thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            task.OpenTaskFiltersWindow();
        });
    }



    public ICommand OpenChecksWindowCommand { get; }
    /// <summary>Метод открытия окна проверок задач</summary>
    private async void OnOpenChecksWindowCommandExecuted()
    {
        //INFO: Создаём каталог, если он не создан
        if (!Directory.Exists(Check.ChecksPath))
            Directory.CreateDirectory(Check.ChecksPath);

        CheckIsInitialize = false;

        
        ChecksViewModel checks = null;

        // Unlike the filters handler, the progress notification is disposed at the end of this
        // block, before the checks window is opened.
        using (Notifier.ShowProgressBar("Initialize Checks", true))
        {
            //NOTE: Возможно это замедлит процесс, но зато предоставит некоторое окно со статусом инициализации
            await Task.Yield();

            try
            {
                checks = new ChecksViewModel(_Faults, _ScriptFileName);
            }
            catch (OperationCanceledException)
            {
                Notifier.Show("Operation was cancelled", NotifyType.Warning);

                CheckIsInitialize = true;

                return;
            }
        }

        CheckIsInitialize = true;
 
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Opens the window through the new view-model's own command, passing null as the
            // parameter.
            checks.OpenChecksWindowCommand.Execute(null);
        });
    }
}
