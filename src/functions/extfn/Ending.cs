/*
 * Truncates a sequence, lazily, at the first item for which a supplied predicate function returns
 * true. The two nested subclasses differ only in includeMatchingItem: ItemsUntil keeps the
 * matching item and ItemsBefore drops it. call wraps the input iterator and the predicate in an
 * EndingIterator. That iterator pulls one item at a time and stops for good once the predicate
 * matches or the input runs out.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.io;

namespace Saxon.Eej.functions.extfn
{
    public abstract class Ending : SystemFunction
	{
        public class ItemsUntil : Ending
        {
            protected internal override bool includeMatchingItem()
            {
                return true;
            }

            public override String getStreamerName()
            {
                return "saxon:ItemsUntil";
            }
        }

		public class ItemsBefore : Ending
        { 
	        protected internal override bool includeMatchingItem()
	        {
		        return false;
	        }

	        public override String getStreamerName()
	        {
		        return "saxon:ItemsBefore";
	        }
        }

        private class EndingIterator : SequenceIterator, Closeable
        {
	        private readonly SequenceIterator baseIterator;
	        private readonly Function end;
	        private readonly bool inclusive;
	        private readonly XPathContext context;
	        /// <summary>
	        /// Set once the input is exhausted or the predicate has matched; after that next
	        /// returns null without reading the base iterator or calling the predicate again.
	        /// </summary>
	        private bool finished;

	        internal EndingIterator(SequenceIterator @in, Function end, bool inclusive, XPathContext context)
	        {
		        baseIterator = @in;
		        this.end = end;
		        this.inclusive = inclusive;
		        this.context = context;
	        }

	        public Item next()
	        {
		        try
		        {
			        if (finished)
			        {
				        return null;
			        }

			        Item current = baseIterator.next();
			        if (current == null)
			        {
				        finished = true;
				        return null;
			        }

			        // The predicate is called with each item as a one-item sequence, and the first
			        // item of its result must be a boolean or the cast fails. Example: for input
			        // (1,2,3,4) and a predicate true for 3, ItemsUntil yields 1,2,3 and
			        // ItemsBefore yields 1,2.
			        bool matched = ((BooleanValue) end.call(context, SequenceTool.fromItems(current)).head())
				        .getBooleanValue();
			        if (!matched)
			        {
				        return current;
			        }

			        finished = true;
			        if (inclusive)
			        {
				        return current;
			        }
			        // In the exclusive case the base iterator is closed here, because no more
			        // items will be read from it.
			        baseIterator.close();
			        return null;
		        }
		        catch (XPathException xpe)
		        {
			        // A failure inside the predicate call is rethrown wrapped as an
			        // UncheckedXPathException.
			        throw new UncheckedXPathException(xpe);
		        }
	        }

            public void close()
            {
                baseIterator.close();
            }

            public void discharge()
            {
                baseIterator.discharge();
            }
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator transformIter = arguments[0].iterate();
            Function end = (Function)arguments[1].head();
            return new LazySequence(
                new EndingIterator(transformIter, end, includeMatchingItem(), context));
        }

        /// <summary>
        /// Chosen by each subclass: true keeps the item that satisfied the predicate as the last
        /// item of the result.
        /// </summary>
        protected internal abstract bool includeMatchingItem();
    }

}
