// Plain stand-in for the core engine's CustomMap class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a map whose keys are compared with a given equality matcher.</summary>
    public class CustomMap<K, V>
    {
        private readonly Dictionary<K, V> map;

        public CustomMap(IEqualityComparer<K> matcher)
        {
            map = new Dictionary<K, V>(matcher);
        }

        public void put(K key, V value)
        {
            map[key] = value;
        }

        public V get(K key)
        {
            V value;
            return map.TryGetValue(key, out value) ? value : default(V);
        }

        public bool containsKey(K key)
        {
            return map.ContainsKey(key);
        }

        public ICollection<V> values()
        {
            return map.Values;
        }
    }
}
