// Stand-in for the progress notice of the outside package Notification.Wpf (not served here): only
// the members this product's files call, written from those callers.
namespace Notification.Wpf.Classes;

/// <summary>
/// A shown progress notice: reports go to the notice, <see cref="Cancel"/> is cancelled by its
/// cancel button, and disposing closes it.
/// </summary>
public sealed class NotifierProgress<TProgress> : IProgress<TProgress>, IDisposable
{
    private readonly CancellationTokenSource _Cancellation = new();
    private readonly Action<TProgress> _Report;
    private readonly Action _Close;
    private int _Disposed;

    public NotifierProgress(Action<TProgress> Report, Action Close)
    {
        _Report = Report;
        _Close = Close;
    }

    public CancellationToken Cancel => _Cancellation.Token;

    public void CancelOperation() => _Cancellation.Cancel();

    public void Report(TProgress Value)
    {
        if (Volatile.Read(ref _Disposed) == 0) _Report(Value);
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _Disposed, 1) == 0) _Close();
    }
}
