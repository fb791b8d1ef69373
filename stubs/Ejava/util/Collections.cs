// Plain stand-in for the runtime's java.util.Collections: only the members that src/ calls.
using System.Collections.Generic;

namespace Saxon.Ejava.util
{
    /// <summary>
    /// Static helpers on collections.
    /// </summary>
    public static class Collections
    {
        /// <summary>An unmodifiable list holding just the given item.</summary>
        public static IList<T> singletonList<T>(T item)
        {
            return new List<T> { item }.AsReadOnly();
        }

        /// <summary>True when the two collections have no element in common.</summary>
        public static bool disjoint<T>(IEnumerable<T> c1, IEnumerable<T> c2)
        {
            HashSet<T> set = new HashSet<T>(c1);
            foreach (T item in c2)
            {
                if (set.Contains(item))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
