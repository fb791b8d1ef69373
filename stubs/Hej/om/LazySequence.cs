// Plain stand-in for the core engine's LazySequence: a sequence that reads its iterator once, when first used.
using Saxon.Hej.trans;

namespace Saxon.Hej.om
{
    /// <summary>A sequence wrapping an iterator that has not been read yet; it may be iterated only once.</summary>
    public class LazySequence : Sequence
    {
        private readonly SequenceIterator iterator;
        private bool used;

        public LazySequence(SequenceIterator iterator)
        {
            this.iterator = iterator;
        }

        public virtual Item head()
        {
            return iterate().next();
        }

        public virtual SequenceIterator iterate()
        {
            if (used)
            {
                throw new UncheckedXPathException(new XPathException("A LazySequence can only be read once"));
            }
            used = true;
            return iterator;
        }

        public virtual Sequence makeRepeatable()
        {
            return SequenceTool.toGroundedValue(iterate());
        }
    }
}
