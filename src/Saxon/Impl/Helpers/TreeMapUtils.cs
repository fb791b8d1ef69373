using System.Collections.Generic;
using System.Linq;

namespace Saxon.Impl.Helpers {
    /// <summary>
    /// Helper methods for (a subset of) Java <code>TreeMap</code> objects
    /// </summary>
    public class TreeMapUtils {
        /// <summary>
        /// An empty map gives null. Otherwise the key returned is first or last in the map's
        /// comparer order.
        /// </summary>
        public static K? FirstKey<K, V>(SortedDictionary<K, V> map) where K : class where V : class => map.Count == 0 ? null : map.Keys.First();

        public static K? LastKey<K, V>(SortedDictionary<K, V> map) where K : class where V : class => map.Count == 0 ? null : map.Keys.Last();
    }
}
