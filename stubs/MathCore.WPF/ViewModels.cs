// Stand-in for MathCore.WPF (package not served here): the ViewModel base class, written from its callers
// in ReleaseCMS.DEMO. It names no WPF type, so models built on it also load without WPF.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MathCore.WPF.ViewModels;

public abstract class ViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// With use_dispatcher, the context of the thread the model was made on (on the UI thread, WPF's
    /// dispatcher): PropertyChanged raised on another thread is raised there
    /// </summary>
    private readonly SynchronizationContext _Context;

    /// <summary>Values of the properties kept by Get/Set(value)</summary>
    private readonly Dictionary<string, object> _Values = new();

    protected ViewModel(bool use_dispatcher = false) => _Context = use_dispatcher ? SynchronizationContext.Current : null;

    protected virtual void OnPropertyChanged([CallerMemberName] string PropertyName = null)
    {
        var handlers = PropertyChanged;
        if (handlers is null) return;
        var args = new PropertyChangedEventArgs(PropertyName);
        if (_Context is null || SynchronizationContext.Current == _Context) handlers(this, args);
        else _Context.Send(_ => handlers(this, args), null);
    }

    /// <summary>Sets the field and raises PropertyChanged if the value differs; true when it changed</summary>
    protected virtual bool Set<T>(ref T field, T value, [CallerMemberName] string PropertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(PropertyName);
        return true;
    }

    /// <summary>The value the property last got through Set(value); default before that</summary>
    protected T Get<T>([CallerMemberName] string PropertyName = null) =>
        _Values.TryGetValue(PropertyName, out var value) ? (T)value : default;

    /// <summary>Keeps the property's value and raises PropertyChanged if it differs; true when it changed</summary>
    protected bool Set<T>(T value, [CallerMemberName] string PropertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(Get<T>(PropertyName), value)) return false;
        _Values[PropertyName] = value;
        OnPropertyChanged(PropertyName);
        return true;
    }
}
