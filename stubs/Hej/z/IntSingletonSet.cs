// Plain stand-in for the core engine's IntSingletonSet: an immutable set holding one int.
using System;

namespace Saxon.Hej.z
{
    public class IntSingletonSet : IntSet
    {
        private readonly int value;

        public IntSingletonSet(int value)
        {
            this.value = value;
        }

        public bool contains(int v)
        {
            return v == value;
        }

        public bool add(int v)
        {
            throw new NotSupportedException("IntSingletonSet is immutable");
        }

        public int size()
        {
            return 1;
        }

        public bool isEmpty()
        {
            return false;
        }

        public IntIterator iterator()
        {
            return new IntArraySet.ArrayIterator(new int[] { value }, 1);
        }

        public IntSet copy()
        {
            return this;
        }

        public override bool Equals(object obj)
        {
            return obj is IntSet other && other.size() == 1 && other.contains(value);
        }

        public override int GetHashCode()
        {
            return value;
        }

        public override string ToString()
        {
            return "{" + value + "}";
        }
    }
}
