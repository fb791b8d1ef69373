/*
 * Returns, lazily, the input items up to but not including the first item for which the
 * predicate's effective boolean value is false. With one argument the predicate is fn:data, so the
 * sequence stops at the first item whose atomized value has a false effective boolean value. Once
 * an item fails, the base iterator is closed and every later call to next() returns null.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.functions.extfn
{
    /**
     * The function saxon:leading() takes two arguments: a sequence, and
     * a predicate function that is true for the initial segment of the sequence 
     * that is required. This differs from fn:take-while() in that the sequence
     * that is returned is not grounded, but delivers results lazily (so it is
     * effectively streamable
     */

    public class Leading : SystemFunction
    {

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // One clean context is created here and shared by all predicate calls that the
            // iterator makes.
            XPathContext c2 = context.newCleanContext();
            Function function;
            if (arguments.Length != 2)
            {
                function = context.getConfiguration().makeSystemFunction("data", 1);
            }
            else
            {
                function = (Function)arguments[1].head();
            }

            return SequenceTool.toLazySequence(new LeadingIterator(arguments[0].iterate(), function, c2));
        }

        private class LeadingIterator : SequenceIterator, Saxon.Ejava.io.Closeable
        {

            private SequenceIterator __base;
            private Function function;
            private XPathContext context;
            private bool exhausted = false;
            /// <summary>
            /// Argument array reused for every predicate call, holding the current item.
            /// </summary>
            Sequence[] args = new Sequence[1];

            public LeadingIterator(SequenceIterator __base, Function function, XPathContext context)
            {
                this.__base = __base;
                this.function = function;
                this.context = context;
            }

            public Item next()
            {
                if (!exhausted)
                {
                    Item nextItem = __base.next();
                    if (nextItem == null)
                    {
                        return null;
                    }
                    args[0] = nextItem;
                    try
                    {
                        // For input 1, 2, 0, 3 with the default fn:data predicate, 1 and 2 are
                        // returned and 0 ends the sequence, so 3 is never read.
                        bool ebv = ExpressionTool.effectiveBooleanValue(
                        dynamicCall(function, context, args).iterate());
                        if (ebv)
                        {
                            return nextItem;
                        }
                        else
                        {
                            // The failing item itself is dropped, not returned.
                            exhausted = true;
                            __base.close();
                            return null;
                        }
                    }
                    catch (XPathException e)
                    {
                        // Predicate errors are wrapped as unchecked exceptions so that they can
                        // leave next().
                        throw new UncheckedXPathException(e);
                    }
                }
                return null;
            }

            public void close()
            {
                __base.close();
            }

            public void discharge()
            {
                __base.discharge();
            }
        }
    }
}
