// Plain stand-in for the core engine's ManualIterator: only the members that src/ calls or overrides.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>
    /// A focus iterator whose current item and position are set by the caller rather than by
    /// reading a sequence.
    /// </summary>
    public class ManualIterator : FocusIterator, LookaheadIterator, ReversibleIterator
    {
        private Item item;
        private int _position;

        public ManualIterator()
        {
            item = null;
            _position = 0;
        }

        public ManualIterator(Item value, int position)
        {
            item = value;
            _position = position;
        }

        public ManualIterator(Item value)
        {
            item = value;
            _position = 1;
        }

        public virtual void setContextItem(Item value) { item = value; }
        public virtual void incrementPosition() { _position++; }

        /// <summary>A manual iterator is not advanced by reading: next() delivers nothing.</summary>
        public virtual Item next() { return null; }

        public virtual Item current() { return item; }
        public virtual int position() { return _position; }

        public virtual bool supportsGetLength() { return false; }

        public virtual int getLength()
        {
            throw new System.NotSupportedException("ManualIterator.getLength: the length of a manually set focus is not known to this stand-in");
        }
        public virtual void close() { }
    }
}
