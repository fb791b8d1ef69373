// Plain stand-in for the core engine's IntToIntArrayMap: an IntToIntMap meant for small maps (here also on a .NET Dictionary).
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    /// <summary>Maps int to int; absent keys give the default value, int.MaxValue.</summary>
    public class IntToIntArrayMap : IntToIntMap
    {
        private readonly Dictionary<int, int> map;
        private const int defaultValue = int.MaxValue;

        public IntToIntArrayMap(int capacity)
        {
            map = new Dictionary<int, int>(capacity);
        }

        public int get(int key)
        {
            return map.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public void put(int key, int value)
        {
            map[key] = value;
        }

        public int size()
        {
            return map.Count;
        }

        public int getDefaultValue()
        {
            return defaultValue;
        }
    }
}
