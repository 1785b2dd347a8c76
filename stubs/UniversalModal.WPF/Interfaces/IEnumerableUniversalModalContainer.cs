// Stand-in for UniversalModal.WPF (package not served here): IEnumerableUniversalModalContainer, written
// from its callers in ReleaseCMS.DEMO (RangeBlockViewModel, RangeAtaLogicViewModel).
using System.Collections;

namespace UniversalModal.WPF.Interfaces;

/// <summary>An edited list of plain values</summary>
public interface IEnumerableUniversalModalContainer
{
    IList Elements { get; }
}
