/*
 * Returns, lazily, the 1-based positions of the input items for which the predicate function
 * returns true. The iterator counts every item it reads and yields that count as an integer each
 * time the predicate holds. A predicate result that is empty or false skips the item. Errors from
 * the predicate are wrapped as unchecked exceptions when they leave next().
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /**
     * This class implements the saxon:index-where() function
     */

    public class IndexWhere : SystemFunction
    {

        /// <summary>
        /// Declares the range of the returned integers: from 1 up to the maximum sequence length.
        /// </summary>
        public override IntegerValue[] getIntegerBounds()
        {
            return new IntegerValue[] { Int64Value.PLUS_ONE, Expression.MAX_SEQUENCE_LENGTH };
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SequenceIterator input = arguments[0].iterate();
            Function predicate = (Function)arguments[1].head();
            return new LazySequence(new IndexIterator(input, context, predicate));
        }

        private class IndexIterator : SequenceIterator, Saxon.Ejava.io.Closeable
        {
            /// <summary>
            /// Count of items read so far, including those that did not match, which makes the
            /// positions 1-based.
            /// </summary>
            int index = 0;
            SequenceIterator __base;
            Function predicate;
            XPathContext context;

            public IndexIterator(SequenceIterator __base, XPathContext context, Function predicate)
            {
                this.__base = __base;
                this.context = context;
                this.predicate = predicate;
            }

            public void close()
            {
                __base.close();
            }

            public void discharge()
            {
                __base.discharge();
            }

            public Item next()
            {
                Item nextItem;
                while ((nextItem = __base.next()) != null)
                {
                    index++;
                    Sequence[] args = new Sequence[] { nextItem };
                    try
                    {
                        // The first item of the predicate's result is taken as an xs:boolean. For
                        // input a, b, c where b and c match, the results are 2 then 3.
                        BooleanValue b = (BooleanValue)SystemFunction.dynamicCall(predicate, context, args).head();
                        if (b != null && b.getBooleanValue())
                        {
                            return new Int64Value(index);
                        }
                    }
                    catch (XPathException e)
                    {
                        throw new UncheckedXPathException(e);
                    }
                }
                return null;
            }


        }
    }
}
