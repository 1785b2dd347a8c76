/*
 * Wraps a RangeBlock for the block edit window. It copies the block name and wraps the fault ids
 * and dependency names in editable list containers. Title is kept in step with BlockName, and
 * RangeAtaLogicViewModel reads these members back after the dialog closes.
 */
using ReleaseCMS.DEMO.Classes.Fault.Range.Base;
using UniversalModal.WPF.Interfaces;
using UniversalModal.WPF.Models;

namespace ReleaseCMS.DEMO.ViewModels.Range;

public class RangeBlockViewModel : MathCore.ViewModels.ViewModel
{
    private string _Title;
    private string _BlockName;
    private IEnumerableUniversalModalContainer _FaultList;
    private IEnumerableUniversalModalContainer _Dependences;

    public RangeBlockViewModel() : base(true) { }

    /// <summary>
    /// The containers are built from the block's own collections; edits reach the block only when
    /// the caller copies Elements back.
    /// </summary>
    public RangeBlockViewModel(RangeBlock block) : this()
    {
        BlockName = block.BlockName;
        FaultList = new EnumerableUniversalModalViewModel<int>(block.FaultList);
        Dependences = new EnumerableUniversalModalViewModel<string>(block.Dependences);
        SetTitle();
    }

    public string Title
    {
        get => _Title;
        set => Set(ref _Title, value);
    }

    public string BlockName
    {
        get => _BlockName;
        set
        {
            // The title is refreshed after the name is stored, so naming a block A1 gives the
            // title "Block A1".
            Set(ref _BlockName, value);
            SetTitle();
        }
    }

    public IEnumerableUniversalModalContainer FaultList
    {
        get => _FaultList;
        set => Set(ref _FaultList, value);
    }

    public IEnumerableUniversalModalContainer Dependences
    {
        get => _Dependences;
        set => Set(ref _Dependences, value);
    }

    /// <summary>
    /// A null BlockName yields the title "Block ", because string concatenation treats null as
    /// empty.
    /// </summary>
    private void SetTitle() => Title = "Block " + BlockName;
}
