using System.Collections.Generic;

namespace Saxon.Impl.Helpers {
    /// <summary>
    /// Helper methods giving linked lists the queue operations that callers expect.
    /// </summary>
    public class LinkedListUtils {
        /// <summary>Removes and returns the first item, or default when the list is empty.</summary>
        public static T PollFirst<T>(LinkedList<T> list) {
            if (list.Count == 0) {
                return default;
            }
            T first = list.First.Value;
            list.RemoveFirst();
            return first;
        }

        /// <summary>Appends every item of extra at the end; true if the list changed.</summary>
        public static bool AddAll<T>(LinkedList<T> list, IEnumerable<T> extra) {
            bool changed = false;
            foreach (var item in new List<T>(extra)) {
                list.AddLast(item);
                changed = true;
            }
            return changed;
        }
    }
}
