// Plain stand-in for the core engine's ContextMappingIterator class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an iterator that applies a mapping function to each item of the focus of
    /// a context (the context's current iterator), with that item as context item, and delivers the
    /// concatenation of the results.</summary>
    public class ContextMappingIterator : SequenceIterator
    {
        private readonly FocusIterator @base;
        private readonly ContextMappingFunction action;
        private readonly XPathContext context;
        private SequenceIterator stepIterator;

        public ContextMappingIterator(ContextMappingFunction action, XPathContext context)
        {
            @base = context.getCurrentIterator();
            this.action = action;
            this.context = context;
        }

        public Item next()
        {
            while (true)
            {
                if (stepIterator != null)
                {
                    Item nextItem = stepIterator.next();
                    if (nextItem != null)
                    {
                        return nextItem;
                    }
                    stepIterator = null;
                }
                if (@base.next() == null)
                {
                    return null;
                }
                stepIterator = action(context);
            }
        }

        public void close()
        {
            if (stepIterator != null)
            {
                stepIterator.close();
            }
            @base.close();
        }
    }
}
