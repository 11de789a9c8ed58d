/*
 * Adds a lazy enumerator that drains a concurrent queue, taking items one at a time until the
 * queue reports empty.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ElmeTia.Utilities
{
    public static class EnumerableExtensions
    {
        // https://codereview.stackexchange.com/questions/217407/dequeueing-all-items-from-concurrentqueue-using-enumerable
        public static IEnumerable<T> DequeueAll<T>(this ConcurrentQueue<T> q)
        {
            // Items enqueued during enumeration are also yielded, and stopping the enumeration
            // early leaves the remaining items queued.
            while (q.TryDequeue(out T item))
                yield return item;
        }
    }
}
