using System.Collections.Concurrent;

namespace FendeVel.Utilities.Logging;

/// <summary>A named log; <see cref="Pool"/> holds one log per name, made on first use.</summary>
public class Log : LogItemsCollection
{
    public static LogPool Pool { get; } = new();

    public string Name { get; }

    public Log(string Name) => this.Name = Name;

    public override string ToString() => Name;
}

public class LogPool
{
    private readonly ConcurrentDictionary<string, Log> _Logs = new();

    public Log this[string Name] => _Logs.GetOrAdd(Name, name => new Log(name));

    public IEnumerable<Log> Logs => _Logs.Values;
}
