// Stand-in for MathCore (package not served here): the ViewModel base class, only the members this
// product's files call. Plain INotifyPropertyChanged, no WPF.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MathCore.ViewModels;

public abstract class ViewModel : INotifyPropertyChanged, IDisposable
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>False makes Dispose do nothing (the model is not disposed by its users)</summary>
    private readonly bool _Disposable;

    private bool _Disposed;

    protected ViewModel() : this(false) { }

    protected ViewModel(bool Disposable) => _Disposable = Disposable;

    protected virtual void OnPropertyChanged([CallerMemberName] string PropertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));

    /// <summary>Sets the field and raises PropertyChanged if the value differs; true when it changed</summary>
    protected virtual bool Set<T>(ref T field, T value, [CallerMemberName] string PropertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(PropertyName);
        return true;
    }

    /// <summary>The same as Set(ref field, value)</summary>
    protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string PropertyName = null) => Set(ref field, value, PropertyName);

    public void Dispose()
    {
        if (!_Disposable || _Disposed) return;
        _Disposed = true;
        DisposeManagedObject();
        GC.SuppressFinalize(this);
    }

    protected virtual void DisposeManagedObject() { }
}
