/*
 * Drains a queue lazily, dequeuing each item only when enumeration reaches it; stopping early
 * leaves the rest queued.
 */
using System.Collections.Generic;

namespace FendeVel.ContainerCore.Service.Extensions
{
    internal static class QueueEx
    {
        public static IEnumerable<T> DequeueEnum<T>(this Queue<T> queue)
        {
            while (queue.Count > 0)
                yield return queue.Dequeue();
        }
    }
}
