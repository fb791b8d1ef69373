// Plain stand-in for the core engine's SingleAtomicIterator: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over exactly one atomic value.</summary>
    public class SingleAtomicIterator : AtomicIterator, LookaheadIterator, ReversibleIterator, LastPositionFinder
    {
        private readonly AtomicValue item;
        private bool gone = false;

        private SingleAtomicIterator(AtomicValue value)
        {
            item = value;
        }

        /// <summary>Makes an iterator over one value, or over nothing if the value is null.</summary>
        public static AtomicIterator makeIterator(AtomicValue item)
        {
            if (item == null)
            {
                return EmptyIterator.ofAtomic();
            }
            return new SingleAtomicIterator(item);
        }

        public bool hasNext() { return !gone; }

        public AtomicValue next()
        {
            if (gone)
            {
                return null;
            }
            gone = true;
            return item;
        }

        public bool supportsGetLength() { return true; }
        public int getLength() { return 1; }
        public SequenceIterator getReverseIterator() { return new SingleAtomicIterator(item); }
        public void close() { }
    }
}
