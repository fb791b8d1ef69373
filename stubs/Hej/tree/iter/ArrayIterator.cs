// Plain stand-in for the core engine's ArrayIterator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>Iterators over a slice of an array of items.</summary>
    public abstract class ArrayIterator
    {
        /// <summary>An iterator over items start (inclusive) to end (exclusive) of an array.</summary>
        public class Of<T> : SequenceIterator, LookaheadIterator, ReversibleIterator, LastPositionFinder where T : Item
        {
            private readonly T[] items;
            private readonly int start;
            private readonly int end;
            private int index;

            public Of(T[] items) : this(items, 0, items.Length) { }

            public Of(T[] items, int start, int end)
            {
                this.items = items;
                this.start = start;
                this.end = end;
                index = start;
            }

            public bool hasNext() { return index < end; }

            public Item next()
            {
                if (index >= end)
                {
                    index = end + 1;
                    return null;
                }
                return items[index++];
            }

            public bool supportsGetLength() { return true; }
        public int getLength() { return end - start; }

            public SequenceIterator getReverseIterator()
            {
                T[] reversed = new T[end - start];
                for (int i = 0; i < reversed.Length; i++)
                {
                    reversed[i] = items[end - 1 - i];
                }
                return new Of<T>(reversed);
            }

            public void close() { }
        }
    }
}
