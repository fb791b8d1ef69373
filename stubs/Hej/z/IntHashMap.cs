// Plain stand-in for the core engine's IntHashMap: a map from int keys to values, on a .NET Dictionary.
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    /// <summary>A map from int to T; get() returns default(T) (null) for an absent key.</summary>
    public class IntHashMap<T>
    {
        private readonly Dictionary<int, T> map;

        public IntHashMap()
        {
            map = new Dictionary<int, T>();
        }

        public IntHashMap(int capacity)
        {
            map = new Dictionary<int, T>(capacity);
        }

        public T get(int key)
        {
            return map.TryGetValue(key, out T value) ? value : default(T);
        }

        /// <summary>Sets the value for the key; returns the value it replaced, or the default if the key was new.</summary>
        public T put(int key, T value)
        {
            map.TryGetValue(key, out T previous);
            map[key] = value;
            return previous;
        }

        public bool remove(int key)
        {
            return map.Remove(key);
        }

        public int size()
        {
            return map.Count;
        }

        public IntIterator keyIterator()
        {
            int[] keys = new int[map.Count];
            map.Keys.CopyTo(keys, 0);
            return new IntArraySet.ArrayIterator(keys, keys.Length);
        }

        /// <summary>A new set holding the keys.</summary>
        public IntSet keySet()
        {
            IntHashSet keys = new IntHashSet(map.Count);
            foreach (int k in map.Keys)
            {
                keys.add(k);
            }
            return keys;
        }

        public IEnumerator<T> valueIterator()
        {
            return new List<T>(map.Values).GetEnumerator();
        }

        public IEnumerable<T> valueSet()
        {
            return new List<T>(map.Values);
        }
    }
}
