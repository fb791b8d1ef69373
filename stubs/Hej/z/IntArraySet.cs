// Plain stand-in for the core engine's IntArraySet: a mutable set of ints held as a sorted list.
using System;

namespace Saxon.Hej.z
{
    public class IntArraySet : SortedListIntSet
    {
        public IntArraySet()
        {
        }

        public IntArraySet(IntSet input)
        {
            IntIterator it = input.iterator();
            while (it.hasNext())
            {
                add(it.next());
            }
        }

        public override bool add(int value)
        {
            int pos = contents.BinarySearch(value);
            if (pos >= 0)
            {
                return false;
            }
            contents.Insert(~pos, value);
            return true;
        }

        public override IntSet copy()
        {
            return new IntArraySet(this);
        }

        public override bool Equals(object obj)
        {
            return obj is IntSet other && other.size() == size() && ((IntSet)this).containsAll(other);
        }

        public override int GetHashCode()
        {
            int h = 0;
            foreach (int v in contents)
            {
                h ^= v;
            }
            return h;
        }

        public override string ToString()
        {
            return "{" + string.Join(",", contents) + "}";
        }

        /// <summary>Iterates over the first <c>limit</c> values of an int array.</summary>
        public class ArrayIterator : IntIterator
        {
            private readonly int[] values;
            private readonly int limit;
            private int i;

            public ArrayIterator(int[] values, int limit)
            {
                this.values = values;
                this.limit = limit;
            }

            public bool hasNext()
            {
                return i < limit;
            }

            public int next()
            {
                if (i >= limit)
                {
                    throw new InvalidOperationException("No more values");
                }
                return values[i++];
            }
        }
    }
}
