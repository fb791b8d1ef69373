// Plain stand-in for the core engine's SingletonIterator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>An iterator over a sequence of exactly one item.</summary>
    public class SingletonIterator : SequenceIterator, LookaheadIterator, ReversibleIterator, LastPositionFinder
    {
        private readonly Item item;
        private bool gone = false;

        public SingletonIterator(Item value)
        {
            item = value;
        }

        /// <summary>Makes an iterator over one item, or over nothing if the item is null.</summary>
        public static SequenceIterator makeIterator(Item item)
        {
            if (item == null)
            {
                return EmptyIterator.getInstance();
            }
            return new SingletonIterator(item);
        }

        public bool hasNext() { return !gone; }

        public Item next()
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
        public Item getValue() { return item; }
        public SequenceIterator getReverseIterator() { return new SingletonIterator(item); }
        public void close() { }
    }
}
