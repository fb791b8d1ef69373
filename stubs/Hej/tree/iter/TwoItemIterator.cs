// Plain stand-in for the core engine's TwoItemIterator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over a sequence of exactly two items.</summary>
    public class TwoItemIterator : SequenceIterator, LookaheadIterator, ReversibleIterator, LastPositionFinder
    {
        private readonly Item one;
        private readonly Item two;
        private int pos = 0;

        public TwoItemIterator(Item one, Item two)
        {
            this.one = one;
            this.two = two;
        }

        public Item next()
        {
            if (pos == 0)
            {
                pos = 1;
                return one;
            }
            if (pos == 1)
            {
                pos = 2;
                return two;
            }
            return null;
        }

        public bool supportsGetLength() { return true; }
        public int getLength() { return 2; }
        public void close() { }
    }
}
