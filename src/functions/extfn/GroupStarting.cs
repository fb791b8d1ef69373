using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using System.Collections.Generic;

namespace Saxon.Eej.functions.extfn
{
    /**
     * This class implements the saxon:group-starting() function in XSLT
     */

    public class GroupStarting : SystemFunction
    {

        /// <summary>
        /// Evaluation is lazy, so the predicate runs only as far as the caller reads groups.
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Sequence input = arguments[0];
            Function predicate = (Function)arguments[1].head();
            return new LazySequence(new GroupStartingFunctionIterator(input.iterate(), predicate, context));
        }

        /// <summary>
        /// Splits the input into arrays, each starting at an item for which the predicate is true.
        /// The first item always starts a group: for input 1,2,3,4 with the predicate "is odd",
        /// the groups are [1,2] then [3,4], and an empty input gives no groups.
        /// </summary>
        private class GroupStartingFunctionIterator : SequenceIterator, Saxon.Ejava.io.Closeable
        {
            private SequenceIterator baseIterator;
            private Function function;
            private XPathContext context;
            /// <summary>
            /// Holds the item that matched the predicate and so begins the next group; it is null
            /// before the first match and after the end.
            /// </summary>
            private Item pending;
            private bool finished;

            public GroupStartingFunctionIterator(SequenceIterator @in, Function f, XPathContext context)
            {
                baseIterator = @in;
                function = f;
                this.context = context;
            }

            public Item next()
            {
                // After the last group has been returned, every further call yields null.
                if (finished)
                {
                    return null;
                }
                IList<Item> group = new List<Item>();
                if (pending != null)
                {
                    group.Add(pending);
                }
                try
                {
                    Item nextItem;
                    while ((nextItem = baseIterator.next()) != null)
                    {
                        // An item that matches ends the group in progress, unless that group is
                        // still empty.
                        if (group.Count != 0 && ExpressionTool.effectiveBooleanValue(function.call(context, SequenceTool.fromItems(nextItem)).head()))
                        {
                            pending = nextItem;
                            return makeSimpleArray(group);
                        }
                        else
                        {
                            group.Add(nextItem);
                        }
                    }
                }
                catch (XPathException e)
                {
                    throw new UncheckedXPathException(e);
                }
                // End of input: the group in progress, if any, becomes the last group and no
                // further groups are produced.
                pending = null;
                finished = true;
                return group.Count == 0 ? null : makeSimpleArray(group);
            }

            private SimpleArrayItem makeSimpleArray(IList<Item> group)
            {
                try
                {
                    return SimpleArrayItem.makeSimpleArrayItem(new ListIterator.Of<Item>(group));
                }
                catch (XPathException e)
                {
                    // Building an array from an in-memory list is treated as unable to fail.
                    throw new Saxon.Ejava.lang.AssertionError(e);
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
    }
}
