using System.Collections.Concurrent;

namespace Saxon.Impl.Helpers {
    /// <summary>
    /// Helper methods for (a subset of) Java <code>Queue</code> objects
    /// </summary>
    public class QueueUtils{
        /// <summary>
        /// Retrieves and removes the head of this queue, or returns null if this queue is empty.
        /// </summary>
        /// <param name="queue">The queue to poll from</param>
        /// <typeparam name="T">The type of the items in the queue</typeparam>
        /// <returns>the head of this queue, or <code>null</code> if this queue is empty</returns>
        public static T? Poll<T>(BlockingCollection<T> queue) where T : class {
            // TryTake without a timeout returns at once, so an empty queue yields null instead of
            // blocking.
            return queue.TryTake(out var result) ? result : null;
        }
    }
}
