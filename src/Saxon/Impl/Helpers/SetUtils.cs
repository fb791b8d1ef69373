/*
 * Set helpers shaped like Java collection methods, built on ISet and SortedSet.
 */
using System.Collections.Generic;
using System.Linq;

namespace Saxon.Impl.Helpers {
    public class SetUtils {
        public static bool AddAll<T>(ISet<T> input, ICollection<T> extra) {
            foreach (var item in extra) {
                input.Add(item);
            }

            // Reports true whenever extra is non-empty, even if every item was already in the set.
            return extra.Count > 0;
        }

        public static bool ContainsAll<T>(ISet<T> input, ISet<T> subset) {
            return subset.All(input.Contains);
        }

        /// <summary>
        /// Removes and returns the smallest item in the set's own ordering, or default when empty.
        /// </summary>
        public static T? PollFirst<T>(SortedSet<T> input) {
            var iter = input.GetEnumerator();
            if (iter.MoveNext()) {
                var first = iter.Current;
                // The enumerator is disposed before Remove, since changing the set mid-enumeration
                // is not allowed.
                iter.Dispose();
                input.Remove(first);
                return first;
            }

            return default;
        }
    }
}
