// Plain stand-in: the shared part of IntArraySet and MonotonicIntSet, a set of ints held as a sorted list.
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    /// <summary>A set of ints held as a sorted list; the subclass decides how values are added.</summary>
    public abstract class SortedListIntSet : IntSet
    {
        protected readonly List<int> contents = new List<int>();

        public abstract bool add(int value);

        public abstract IntSet copy();

        public bool contains(int value)
        {
            return contents.BinarySearch(value) >= 0;
        }

        public int size()
        {
            return contents.Count;
        }

        public bool isEmpty()
        {
            return contents.Count == 0;
        }

        public IntIterator iterator()
        {
            return new IntArraySet.ArrayIterator(contents.ToArray(), contents.Count);
        }
    }
}
