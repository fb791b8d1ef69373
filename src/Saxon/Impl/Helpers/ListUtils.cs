using System;
using System.Collections.Generic;
using System.Linq;

namespace Saxon.Impl.Helpers {
    /// <summary>
    /// Helper methods giving lists the operations that callers expect: appending a collection,
    /// removing by position with the removed item returned, taking a sub-list, and sorting.
    /// </summary>
    public class ListUtils {
        /// <summary>Appends every item of extra, in order; true if the list changed.</summary>
        public static bool AddAll<T>(IList<T> list, IEnumerable<T> extra) {
            bool changed = false;
            if (extra == null) {
                return false;
            }
            // A copy is taken first, so a list may be appended to itself.
            foreach (var item in new List<T>(extra)) {
                list.Add(item);
                changed = true;
            }
            return changed;
        }

        /// <summary>Removes the item at the index and returns it.</summary>
        public static T Remove<T>(IList<T> list, int index) {
            T item = list[index];
            list.RemoveAt(index);
            return item;
        }

        /// <summary>The items from fromIndex (inclusive) to toIndex (exclusive), as a new list.</summary>
        public static IList<T> SubList<T>(IList<T> list, int fromIndex, int toIndex) {
            if (fromIndex < 0 || toIndex > list.Count || fromIndex > toIndex) {
                throw new ArgumentOutOfRangeException(nameof(fromIndex), "fromIndex " + fromIndex + ", toIndex " + toIndex + ", size " + list.Count);
            }
            var result = new List<T>(toIndex - fromIndex);
            for (int i = fromIndex; i < toIndex; i++) {
                result.Add(list[i]);
            }
            return result;
        }

        /// <summary>
        /// Sorts the list in place with the comparison. The sort is stable: items that compare
        /// equal keep their order.
        /// </summary>
        public static void Sort<T>(IList<T> list, Comparison<T> comparison) {
            // OrderBy is a stable sort, unlike List.Sort.
            var sorted = list.OrderBy(item => item, Comparer<T>.Create(comparison)).ToList();
            for (int i = 0; i < sorted.Count; i++) {
                list[i] = sorted[i];
            }
        }
    }
}
