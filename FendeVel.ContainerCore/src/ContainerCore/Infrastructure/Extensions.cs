/*
 * Two helpers: Select wraps a progress reporter so that values of another type are mapped through
 * a selector before being reported, and WhenAny races one task per item under a shared
 * cancellation token.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace FendeVel.ContainerCore.Infrastructure
{
    internal static class Extensions
    {
        private class ProgressSelector<T, TSource> : IProgress<TSource>
        {
            public ProgressSelector(IProgress<T> Progress, Func<TSource, T> Selector)
            {
                _Progress = Progress;
                _Selector = Selector;
            }
            public void Report(TSource value) => _Progress.Report(_Selector(value));

            private readonly IProgress<T> _Progress;
            private readonly Func<TSource, T> _Selector;
        }
        /// <summary>
        /// With no reporter this returns null rather than a wrapper, so callers can pass the result
        /// on as an optional progress.
        /// </summary>
        public static IProgress<TSource> Select<TSource, T>(this IProgress<T> Progress, Func<TSource, T> Selector)
            => (Progress != null) ? new ProgressSelector<T, TSource>(Progress, Selector) : (IProgress<TSource>)null;

        public static async Task<TResult> WhenAny<T, TResult>(this IEnumerable<T> items, Func<T, CancellationToken, Task<TResult>> Selector)
        {
            var cancellation = new CancellationTokenSource();
            // The outer await yields the first task to finish and the inner one its result, so if
            // that task faulted or was canceled its exception is thrown. TakeWhile stops starting
            // tasks for further items once the token is canceled.
            return await await Task.WhenAny(items.Select(item =>
            {
                var result = Selector(item, cancellation.Token);
                // Only a successful task cancels the token, which tells the other running tasks to
                // stop.
                result.ContinueWith(_ => cancellation.Cancel(), TaskContinuationOptions.OnlyOnRanToCompletion);
                return result;
            })
            .TakeWhile(_ => !cancellation.IsCancellationRequested))
            .ConfigureAwait(false);
        }
    }
}
