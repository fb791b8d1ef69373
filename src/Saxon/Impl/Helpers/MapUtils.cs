using System;
using System.Collections.Generic;

namespace Saxon.Impl.Helpers {
    /// <summary>
    /// Helper methods giving dictionaries the map operations that callers expect: a lookup that
    /// yields the default value for an absent (or null) key, and a put that returns the value it
    /// replaced.
    /// </summary>
    public static class MapUtils {
        /// <summary>The value held for the key, or default when there is none.</summary>
        public static V Get<K, V>(this IDictionary<K, V> map, K key) {
            if (key == null) {
                return default;
            }
            return map.TryGetValue(key, out var value) ? value : default;
        }

        /// <summary>The value held for the key, or defaultValue when there is none.</summary>
        public static V GetOrDefault<K, V>(this IDictionary<K, V> map, K key, V defaultValue) {
            if (key == null) {
                return defaultValue;
            }
            return map.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Sets the value for the key and returns the value it replaced, or default when the key
        /// was absent.
        /// </summary>
        public static V Put<K, V>(this IDictionary<K, V> map, K key, V value) {
            map.TryGetValue(key, out var old);
            map[key] = value;
            return old;
        }

        /// <summary>
        /// Returns the value for the key; when there is none, computes it with the function, stores
        /// it and returns it.
        /// </summary>
        public static V ComputeIfAbsent<K, V>(this IDictionary<K, V> map, K key, Func<K, V> function) {
            if (map.TryGetValue(key, out var value) && value != null) {
                return value;
            }
            value = function(key);
            if (value != null) {
                map[key] = value;
            }
            return value;
        }

        /// <summary>
        /// The keys of the map, as a set copied from it, so the map may be changed while the set is
        /// enumerated.
        /// </summary>
        public static ISet<K> KeySet<K, V>(this IDictionary<K, V> map) {
            return new HashSet<K>(map.Keys);
        }
    }
}
