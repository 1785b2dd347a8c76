using System.Collections.ObjectModel;

namespace FendeVel.Utilities.Logging;

/// <summary>
/// A level of the log tree: its entries in the order added. Entries are found by their
/// <see cref="LogItem.Value"/>; the indexer adds an entry when none has that value.
/// </summary>
public abstract class LogItemsCollection
{
    private readonly object _SyncRoot = new();

    public ObservableCollection<LogItem> Items { get; } = [];

    public LogItem this[string Value]
    {
        get
        {
            lock (_SyncRoot)
                return Items.FirstOrDefault(item => item.Value == Value) ?? Add(DateTime.Now, Value, LogType.Information);
        }
    }

    public LogItem Add(string Value, LogType Type) => Add(DateTime.Now, Value, Type);

    public LogItem Add(DateTime Time, string Value, LogType Type)
    {
        var item = new LogItem(Time, Value, Type);
        lock (_SyncRoot)
            Items.Add(item);
        return item;
    }

    public bool Contains(Func<LogItem, bool> Selector)
    {
        lock (_SyncRoot)
            return Items.Any(Selector);
    }
}
