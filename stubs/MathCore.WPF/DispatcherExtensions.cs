// Stand-in for MathCore.WPF (package not served here): awaiting a Dispatcher, written from its caller in
// ReleaseCMS.DEMO (`await Application.Current.Dispatcher` returns to the UI thread); WPF's Dispatcher does the work.
using System.Runtime.CompilerServices;

namespace System.Windows.Threading;

public static class DispatcherExtensions
{
    /// <summary>`await dispatcher` goes on on the dispatcher's thread</summary>
    public static DispatcherAwaiter GetAwaiter(this Dispatcher dispatcher) => new(dispatcher);

    public readonly struct DispatcherAwaiter(Dispatcher dispatcher) : INotifyCompletion
    {
        public bool IsCompleted => dispatcher.CheckAccess();

        public void OnCompleted(Action continuation) => dispatcher.BeginInvoke(continuation);

        public void GetResult() { }
    }
}
