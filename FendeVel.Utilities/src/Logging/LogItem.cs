using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FendeVel.Utilities.Logging;

/// <summary>
/// A log entry: <see cref="Value"/> is its text, which the code updates as the work goes on;
/// <see cref="Message"/> and <see cref="Data"/> carry details; its own entries are the steps below it.
/// </summary>
public class LogItem : LogItemsCollection, INotifyPropertyChanged
{
    private string _Value;
    private string _Message;
    private object _Data;
    private LogType _Type;

    public DateTime Time { get; }

    public string Value { get => _Value; set => Set(ref _Value, value); }

    public string Message { get => _Message; set => Set(ref _Message, value); }

    public object Data { get => _Data; set => Set(ref _Data, value); }

    public LogType Type { get => _Type; set => Set(ref _Type, value); }

    public LogItem(DateTime Time, string Value, LogType Type)
    {
        this.Time = Time;
        _Value = Value;
        _Type = Type;
    }

    /// <summary>Adds an error entry below this one.</summary>
    public LogItem Error(string Value) => Add(Value, LogType.Error);

    public override string ToString() => $"{Time:yyyy-MM-dd HH:mm:ss} [{Type}] {Value}";

    public event PropertyChangedEventHandler PropertyChanged;

    private void Set<T>(ref T Field, T Value, [CallerMemberName] string PropertyName = null)
    {
        if (Equals(Field, Value)) return;
        Field = Value;
        PropertyChanged?.Invoke(this, new(PropertyName));
    }
}
