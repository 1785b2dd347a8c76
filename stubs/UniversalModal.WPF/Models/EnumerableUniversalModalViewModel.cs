// Stand-in for UniversalModal.WPF (package not served here): EnumerableUniversalModalViewModel<T>,
// written from its callers in ReleaseCMS.DEMO (RangeBlockViewModel).
using System.Collections;
using System.Collections.ObjectModel;

using UniversalModal.WPF.Interfaces;

namespace UniversalModal.WPF.Models;

/// <summary>An edited copy of a list of values</summary>
public class EnumerableUniversalModalViewModel<T> : IEnumerableUniversalModalContainer
{
    public EnumerableUniversalModalViewModel(IEnumerable<T> Elements) => this.Elements = new ObservableCollection<T>(Elements ?? []);

    public ObservableCollection<T> Elements { get; }

    IList IEnumerableUniversalModalContainer.Elements => Elements;
}
