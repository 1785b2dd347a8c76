/*
 * Edits one RangeAtaLogic. The base list is filled from the logic's RangeLogics blocks. A command
 * opens a modal window for a chosen block, and once that window closes the block's name, fault ids
 * and dependencies are replaced with the edited values.
 */
namespace ReleaseCMS.DEMO.ViewModels.Range;

public class RangeAtaLogicViewModel : UniversalModal.WPF.Models.UniversalModalViewModelNamed<Classes.Fault.Range.Base.RangeBlock>
{
    private string _AtaName;

    public RangeAtaLogicViewModel() { }

    public RangeAtaLogicViewModel(Classes.Fault.Range.Base.RangeAtaLogic logic) : base(logic.RangeLogics)
    {
        AtaName = logic.AtaName;
        // Only this constructor creates the command, so an instance built with the parameterless
        // constructor has a null OpenRangeBlockWindowCommand.
        OpenRangeBlockWindowCommand = new FendeVel.Utilities.Commands.LambdaCommand<Classes.Fault.Range.Base.RangeBlock>(
            OnOpenRangeBlockWindowCommandExecuted,
            CanNotNullCommandExecuted);
    }

    public string AtaName
    {
        get => _AtaName;
        set
        {
            _AtaName = value;
            OnPropertyChanged(nameof(AtaName));
        }
    }

    /// <summary>
    /// The command is disabled when no block is selected.
    /// </summary>
    private static bool CanNotNullCommandExecuted(Classes.Fault.Range.Base.RangeBlock block) => block is not null;

    public System.Windows.Input.ICommand OpenRangeBlockWindowCommand { get; }
    /// <summary>
    /// Write-back runs after ShowDialog returns, however the window was closed. Both lists are
    /// rebuilt as new sorted collections, so fault ids 7, 3, 5 come back as 3, 5, 7. Any exception,
    /// including a failed cast of Elements, is shown through Notifier instead of being thrown.
    /// </summary>
    private void OnOpenRangeBlockWindowCommandExecuted(Classes.Fault.Range.Base.RangeBlock block)
    {
        try
        {
            var dataModel = new RangeBlockViewModel(block);
            var window = new Views.Range.Logic.RangeBlockDataWindow { DataContext = dataModel };
            window.ShowDialog();

            block.BlockName = dataModel.BlockName;
            block.FaultList = new System.Collections.ObjectModel.ObservableCollection<int>(
                ((IEnumerable<int>)dataModel.FaultList.Elements).OrderBy(e => e));
            block.Dependences = new System.Collections.ObjectModel.ObservableCollection<string>(
                ((IEnumerable<string>)dataModel.Dependences.Elements).OrderBy(e => e));
        }
        catch (Exception e) { FendeVel.Utilities.WPF.Notifications.Notifier.Show(e); }
    }
}
