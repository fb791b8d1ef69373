// Plain stand-in for the core engine's IntHashSet: a mutable set of ints on a .NET HashSet.
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    public class IntHashSet : IntSet
    {
        private readonly HashSet<int> set;

        public IntHashSet()
        {
            set = new HashSet<int>();
        }

        public IntHashSet(int capacity)
        {
            set = new HashSet<int>(capacity);
        }

        public bool contains(int value)
        {
            return set.Contains(value);
        }

        public bool add(int value)
        {
            return set.Add(value);
        }

        public bool remove(int value)
        {
            return set.Remove(value);
        }

        public void clear()
        {
            set.Clear();
        }

        public int size()
        {
            return set.Count;
        }

        public bool isEmpty()
        {
            return set.Count == 0;
        }

        public IntIterator iterator()
        {
            int[] values = new int[set.Count];
            set.CopyTo(values);
            return new IntArraySet.ArrayIterator(values, values.Length);
        }

        public IntSet copy()
        {
            IntHashSet result = new IntHashSet(set.Count);
            result.set.UnionWith(set);
            return result;
        }

        public override bool Equals(object obj)
        {
            return obj is IntSet other && other.size() == size() && ((IntSet)this).containsAll(other);
        }

        public override int GetHashCode()
        {
            int h = 0;
            foreach (int v in set)
            {
                h ^= v;
            }
            return h;
        }

        public override string ToString()
        {
            List<int> sorted = new List<int>(set);
            sorted.Sort();
            return "{" + string.Join(",", sorted) + "}";
        }
    }
}
