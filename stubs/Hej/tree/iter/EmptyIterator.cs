// Plain stand-in for the core engine's EmptyIterator: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over the empty sequence.</summary>
    public class EmptyIterator : SequenceIterator, AxisIterator, AtomicIterator, LookaheadIterator, ReversibleIterator, LastPositionFinder
    {
        private static readonly EmptyIterator theInstance = new EmptyIterator();

        protected EmptyIterator() { }

        public static EmptyIterator getInstance() { return theInstance; }
        public static EmptyIterator emptyIterator() { return theInstance; }
        public static AxisIterator ofNodes() { return theInstance; }
        public static AtomicIterator ofAtomic() { return theInstance; }

        public Item next() { return null; }
        NodeInfo AxisIterator.next() { return null; }
        AtomicValue AtomicIterator.next() { return null; }
        public bool supportsGetLength() { return true; }
        public int getLength() { return 0; }
        public void close() { }
    }
}
