/*
 * Asynchronous auto-reset event: a waiter either uses up a pending signal at once or is queued as
 * a TaskCompletionSource, and Set releases one queued waiter in FIFO order or, with none left,
 * stores a single signal. Both methods share the flag and the queue under a lock on the queue.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;

namespace FendeVel.ContainerCore.Infrastructure
{
    internal class AsyncAutoResetEvent
    {
        /// <summary>
        /// Passing true starts the event signaled, so the first WaitAsync completes at once.
        /// </summary>
        public AsyncAutoResetEvent(bool State = false)
        {
            if (State)
                Set();
        }

        public Task WaitAsync(CancellationToken Cancel = default)
        {
            lock (_Waits)
            {
                if (_Signaled)
                {
                    _Signaled = false;
                    return __Completed;
                }

                var source = new TaskCompletionSource<bool>();
                var registration = default(CancellationTokenRegistration);
                registration = Cancel.Register(() =>
                {
                    source.TrySetCanceled();
                    registration.Dispose();
                });

                _Waits.Enqueue(source);

                source.Task.ContinueWith(_ => registration.Dispose(), Cancel);

                return source.Task;
            }
        }

        public void Set()
        {
            TaskCompletionSource<bool> toRelease = null;

            lock (_Waits)
            {
                // Canceled waits stay queued until this point; they are skipped so a signal is
                // never spent on them.
                while (toRelease is null && _Waits.Count > 0)
                {
                    var wait = _Waits.Dequeue();
                    if (!wait.Task.IsCompleted)
                        toRelease = wait;
                }
                // Repeated Sets with no waiter collapse into one stored signal.
                if (toRelease is null && !_Signaled)
                    _Signaled = true;
            }

            // The waiter is completed outside the lock, since its continuations may run inline
            // here.
            toRelease?.TrySetResult(true);
        }

        private bool _Signaled;
        private readonly Queue<TaskCompletionSource<bool>> _Waits = new Queue<TaskCompletionSource<bool>>();

        static private readonly Task __Completed = Task.FromResult(true);
    }
}
