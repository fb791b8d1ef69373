// Plain stand-in for the core engine's MonotonicIntSet: a set of ints added in ascending order.
using System;
using System.Collections.Generic;

namespace Saxon.Hej.z
{
    /// <summary>A set of ints to which values must be added in increasing order; held as a sorted list.</summary>
    public class MonotonicIntSet : IntSet
    {
        private readonly List<int> contents = new List<int>();

        public bool contains(int value)
        {
            return contents.BinarySearch(value) >= 0;
        }

        /// <summary>Adds a value not less than any present; returns false if it is already the last one.</summary>
        public bool add(int value)
        {
            if (contents.Count > 0)
            {
                int last = contents[contents.Count - 1];
                if (value == last)
                {
                    return false;
                }
                if (value < last)
                {
                    throw new ArgumentException("Values must be added in ascending order");
                }
            }
            contents.Add(value);
            return true;
        }

        public bool remove(int value)
        {
            int pos = contents.BinarySearch(value);
            if (pos < 0)
            {
                return false;
            }
            contents.RemoveAt(pos);
            return true;
        }

        public void clear()
        {
            contents.Clear();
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

        public IntSet copy()
        {
            MonotonicIntSet result = new MonotonicIntSet();
            result.contents.AddRange(contents);
            return result;
        }
    }
}
