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

            public Of(T[] items, int start, int end)
            {
                this.items = items;
                this.start = start;
                this.end = end;
                index = start;
            }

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

            public void close() { }
        }
    }
}
