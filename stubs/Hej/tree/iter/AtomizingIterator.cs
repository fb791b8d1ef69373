// Plain stand-in for the core engine's AtomizingIterator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.tree.iter
{
    /// <summary>Delivers the atomized values of the items of another iterator.</summary>
    public class AtomizingIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private SequenceIterator currentValue = null;

        public AtomizingIterator(SequenceIterator @base)
        {
            this.@base = @base;
        }

        public Item next()
        {
            while (true)
            {
                if (currentValue != null)
                {
                    Item v = currentValue.next();
                    if (v != null)
                    {
                        return v;
                    }
                    currentValue = null;
                }
                Item nextSource = @base.next();
                if (nextSource == null)
                {
                    return null;
                }
                currentValue = nextSource.atomize().iterate();
            }
        }

        public void close() { @base.close(); }
    }
}
