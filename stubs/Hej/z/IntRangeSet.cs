// Plain stand-in for the core engine's IntRangeSet: a mutable set of ints, here held in a .NET SortedSet.
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    public class IntRangeSet : IntSet
    {
        private readonly SortedSet<int> set = new SortedSet<int>();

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
            IntRangeSet result = new IntRangeSet();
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
            return "{" + string.Join(",", set) + "}";
        }
    }
}
