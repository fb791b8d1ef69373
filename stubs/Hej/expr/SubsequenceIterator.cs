// Plain stand-in for the core engine's SubsequenceIterator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Delivers the items of a base iterator at 1-based positions min to max inclusive.</summary>
    public class SubsequenceIterator : SequenceIterator
    {
        private readonly SequenceIterator baseIterator;
        private readonly int max;
        private int position;

        private SubsequenceIterator(SequenceIterator baseIterator, int min, int max)
        {
            this.baseIterator = baseIterator;
            this.max = max;
            for (position = 1; position < min; position++)
            {
                if (baseIterator.next() == null)
                {
                    break;
                }
            }
        }

        public static SequenceIterator make(SequenceIterator baseIterator, int min, int max)
        {
            return new SubsequenceIterator(baseIterator, min < 1 ? 1 : min, max);
        }

        public Item next()
        {
            if (position > max)
            {
                baseIterator.close();
                return null;
            }
            position++;
            return baseIterator.next();
        }

        public void close()
        {
            baseIterator.close();
        }
    }
}
