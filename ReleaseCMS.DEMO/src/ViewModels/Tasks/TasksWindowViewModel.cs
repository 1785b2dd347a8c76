/*
 * Holds the two parts of the tasks window: a TasksAtaViewModel built from the given faults and
 * script file name, and a fresh ReportTemplateViewModel for report templates.
 */
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.ViewModels.Reports;

using MathCore.ViewModels;

using System.Collections.Generic;
using System.Linq;

namespace ReleaseCMS.DEMO.ViewModels.Tasks;

/// <summary>Окно задач BSTO ATA</summary>
public class TasksWindowViewModel : ViewModel
{
    private readonly string _ScriptFileName;

    /// <summary>
    /// Starts with a parameterless instance so bindings see a non-null object; the full constructor
    /// replaces it.
    /// </summary>
    private TasksAtaViewModel _AtaTasks = new ();
    /// <summary>Список задач BSTO ATA</summary>
    public TasksAtaViewModel AtaTasks { get => _AtaTasks; set => Set(ref _AtaTasks, value); }


    private ReportTemplateViewModel _TemplateViewModel;
    /// <summary>Шаблоны отчётов</summary>
    public ReportTemplateViewModel TemplateViewModel { get => _TemplateViewModel; set => Set(ref _TemplateViewModel, value); }

    public TasksWindowViewModel() : base(true) { }

    public TasksWindowViewModel(IEnumerable<FaultComplexInfo> faults, string ScriptFileName) : base(true)
    {
        _ScriptFileName = ScriptFileName;

        // Reuses the array if faults already is one, otherwise enumerates it once into an array,
        // so later users do not run the source sequence again.
        var _Faults = faults as FaultComplexInfo[] ?? faults.ToArray();

        AtaTasks = new TasksAtaViewModel(_Faults, _ScriptFileName);
        // Set only here; with the parameterless constructor TemplateViewModel stays null.
        TemplateViewModel = new ();
    }
}
