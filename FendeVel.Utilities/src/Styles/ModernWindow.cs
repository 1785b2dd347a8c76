using System.Diagnostics;

namespace FendeVel.Utilities.Styles;

/// <summary>The demo's working time: its length, and the clock that runs from its first use (the main window).</summary>
public static class ModernWindow
{
    /// <summary>The demo's working time, one hour.</summary>
    public const double TimerMiliseconds = 60 * 60 * 1000;

    public static Stopwatch Watch { get; } = Stopwatch.StartNew();
}
