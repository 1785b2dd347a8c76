/*
 * Exposes a list of RangeAtaLogic entries with two commands. One opens the list window without
 * blocking, using this instance as its data context. The other edits a single logic in a modal
 * window through RangeAtaLogicViewModel, then writes the edited name and block list back onto that
 * logic.
 */
using System.Windows.Input;

using FendeVel.Utilities.Commands;

using UniversalModal.WPF.Models;

namespace ReleaseCMS.DEMO.ViewModels.Range;

public class RangeLogicViewModel : UniversalModalViewModelNamed<Classes.Fault.Range.Base.RangeAtaLogic>
{
    public RangeLogicViewModel()
    {
        OpenRangeLogicWindowCommand = new LambdaCommand(OnOpenRangeLogicWindowCommandExecuted);
        OpenLogicWindowCommand = new LambdaCommand<Classes.Fault.Range.Base.RangeAtaLogic>(OnOpenLogicWindowCommandExecuted);
    }

    /// <summary>
    /// Both constructors create the same two commands; only this one seeds the base list.
    /// </summary>
    public RangeLogicViewModel(IEnumerable<Classes.Fault.Range.Base.RangeAtaLogic> logics) : base(logics)
    {
        OpenRangeLogicWindowCommand = new LambdaCommand(OnOpenRangeLogicWindowCommandExecuted);
        OpenLogicWindowCommand = new LambdaCommand<Classes.Fault.Range.Base.RangeAtaLogic>(OnOpenLogicWindowCommandExecuted);
    }

    public ICommand OpenRangeLogicWindowCommand { get; }

    private void OnOpenRangeLogicWindowCommandExecuted()
    {
        var window = new Views.Range.LogicDataBaseWindow { DataContext = this };
        // Show is non-modal, so the command returns at once and the window keeps this view model
        // as its context.
        window.Show();
    }

    public ICommand OpenLogicWindowCommand { get; }

    private void OnOpenLogicWindowCommandExecuted(Classes.Fault.Range.Base.RangeAtaLogic logic)
    {
        var dataModel = new RangeAtaLogicViewModel(logic);
        var window = new Views.Range.Logic.RangeAtaLogicWindow
        {
            DataContext = dataModel,
            Title = "Ata block name - " + logic.AtaName
        };
        window.ShowDialog();

        // The edited AtaName is written into logic.Name.
        logic.Name = dataModel.AtaName;
        var list = dataModel.Elements;

        // A null or empty Elements list gives the logic a fresh empty collection; otherwise the
        // blocks are copied into a new ObservableCollection.
        if(list is { Count: > 0 })
            logic.RangeLogics = new System.Collections.ObjectModel.ObservableCollection<Classes.Fault.Range.Base.RangeBlock>(dataModel.Elements);
        else
            logic.RangeLogics = new();
    }
}
