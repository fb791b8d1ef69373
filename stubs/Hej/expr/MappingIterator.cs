// Plain stand-in for the core engine's MappingIterator class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an iterator that maps each item of a base iterator to a sequence and
    /// delivers the concatenation of the results.</summary>
    public class MappingIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private readonly SequenceMapper action;
        private SequenceIterator results;

        public MappingIterator(SequenceIterator @base, SequenceMapper action)
        {
            this.@base = @base;
            this.action = action;
        }

        public static SequenceIterator map(SequenceIterator @base, SequenceMapper action)
        {
            return new MappingIterator(@base, action);
        }

        public Item next()
        {
            while (true)
            {
                if (results != null)
                {
                    Item nextItem = results.next();
                    if (nextItem != null)
                    {
                        return nextItem;
                    }
                    results = null;
                }
                Item nextSource = @base.next();
                if (nextSource == null)
                {
                    return null;
                }
                results = action.map(nextSource);
            }
        }

        public void close()
        {
            if (results != null)
            {
                results.close();
            }
            @base.close();
        }
    }
}
