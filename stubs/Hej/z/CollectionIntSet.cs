// Plain stand-in: the shared part of IntHashSet and IntRangeSet, a mutable set of ints on a .NET set.
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    /// <summary>A mutable set of ints held in a .NET set that the subclass chooses.</summary>
    public abstract class CollectionIntSet : IntSet
    {
        protected readonly ISet<int> set;

        protected CollectionIntSet(ISet<int> set)
        {
            this.set = set;
        }

        public abstract IntSet copy();

        public bool contains(int value)
        {
            return set.Contains(value);
        }

        public bool add(int value)
        {
            return set.Add(value);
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
            set.CopyTo(values, 0);
            return new IntArraySet.ArrayIterator(values, values.Length);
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
