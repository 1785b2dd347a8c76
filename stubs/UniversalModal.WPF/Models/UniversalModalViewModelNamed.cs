// Stand-in for UniversalModal.WPF (package not served here): UniversalModalViewModelNamed<T>, written
// from the view models of ReleaseCMS.DEMO that derive from it (RangeLogicViewModel, RangeAtaLogicViewModel).
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using UniversalModal.WPF.Interfaces;

namespace UniversalModal.WPF.Models;

/// <summary>An edited copy of a list of named elements</summary>
public class UniversalModalViewModelNamed<T> : INotifyPropertyChanged where T : INamedElement
{
    public event PropertyChangedEventHandler PropertyChanged;

    public UniversalModalViewModelNamed() : this([]) { }

    public UniversalModalViewModelNamed(IEnumerable<T> Elements) => this.Elements = new ObservableCollection<T>(Elements ?? []);

    public ObservableCollection<T> Elements { get; }

    protected virtual void OnPropertyChanged([CallerMemberName] string PropertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
}
