using Saxon.Ejava.io;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /**
     * Function saxon:ItemsFrom and saxon:ItemsAfter
     */

    public abstract class Starting : SystemFunction {

        /// <summary>
        /// True keeps the first matching item in the result, false starts after it.
        /// </summary>
        protected internal abstract bool includeMatchingItem();

        /**
         * Call the function.
         *
         * @param context   the evaluation context
         * @param arguments the values of the arguments, supplied as Sequences
         * @return the result of the evaluation, in the form of an Iterator
         */

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            Sequence sequence = arguments[0];
            Function condition = (Function) arguments[1].head();
            // Evaluation is lazy: the condition is only called until the first match.
            return new LazySequence(new StartingIterator(sequence.iterate(), condition, includeMatchingItem(), context));
        }

        public class ItemsFrom : Starting
        {
            protected internal override bool includeMatchingItem()  {
                return true;
            }

            /**
         * Get the name of the streaming implementation of this function
         *
         * @return the streamer name for the 'ItemsFrom' function
         */

            public override string getStreamerName()
            {
                return "saxon:ItemsFrom";
            }
        }

        public class ItemsAfter : Starting
        {
            protected internal override bool includeMatchingItem()  {
                return false;
            }

            /**
         * Get the name of the streaming implementation of this function
         *
         * @return the streamer name for the 'ItemsAfter' function
         */
        public override string getStreamerName()
            {
                return "saxon:ItemsAfter";
            }
        }

        /**
         * Iterator that returns all the items in a sequence after the first one that matches a predicate
         */


        private class StartingIterator: SequenceIterator, Closeable {

            /// <summary>
            /// Returns items from the first one for which the condition is true, optionally
            /// skipping that item.
            /// </summary>
            private readonly SequenceIterator baseIterator;
            private readonly Function start;
            private readonly bool inclusive;
            private readonly XPathContext context;
            private bool started = false;

            internal StartingIterator(SequenceIterator inp, Function start, bool inclusive, XPathContext context) {
                baseIterator = inp;
                this.start = start;
                this.inclusive = inclusive;
                this.context = context;
            }

            public Item next() {
                Item nextItem;
                while ((nextItem = baseIterator.next()) != null) {
                    // After the first match every later item is returned without calling the
                    // condition again.
                    if (started) {
                        return nextItem;
                    } else {
                        try {
                            bool b = ((BooleanValue) start.call(context, SequenceTool.fromItems(nextItem)).head()).getBooleanValue();
                            if (b) {
                                started = true;
                                if (inclusive) {
                                    return nextItem;
                                }
                            }
                        } catch (XPathException e) {
                            // next() cannot throw checked errors, so condition failures are
                            // wrapped.
                            throw new UncheckedXPathException(e);
                        }
                    }
                }

                return null;
            }

            public void close() {
                baseIterator.close();
            }
            public void discharge() {
                baseIterator.discharge();
            }
        }
    }


}
