// Plain stand-in for the core engine's IntEmptySet: the immutable empty set of ints.
using System;

namespace Saxon.Hej.z
{
    public sealed class IntEmptySet : IntSet
    {
        private static readonly IntEmptySet THE_INSTANCE = new IntEmptySet();

        private IntEmptySet()
        {
        }

        public static IntEmptySet getInstance()
        {
            return THE_INSTANCE;
        }

        public bool contains(int value)
        {
            return false;
        }

        public bool add(int value)
        {
            throw new NotSupportedException("IntEmptySet is immutable");
        }

        public int size()
        {
            return 0;
        }

        public bool isEmpty()
        {
            return true;
        }

        public IntIterator iterator()
        {
            return new IntArraySet.ArrayIterator(new int[0], 0);
        }

        public IntSet copy()
        {
            return this;
        }

        public override bool Equals(object obj)
        {
            return obj is IntSet other && other.isEmpty();
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public override string ToString()
        {
            return "{}";
        }
    }
}
