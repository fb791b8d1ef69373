/*
 * Runs a fold over the items of the streamed first argument. At open it evaluates the second
 * argument as the starting accumulator and the third as the function. fold-left calls the function
 * for each item as it arrives. fold-right keeps the items in a list and, at close, applies the
 * function from the last item back to the first. Either way, close sends the items of the final
 * accumulator and then closes the output.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:fold-left() and fn:fold-right() over a streamed first argument
    /// (streamed nodes are copied). fold-left applies the function to each item as it arrives;
    /// fold-right has to start from the last item, so it keeps the items until the end.
    /// </summary>
    public class FoldStreamer : StreamingAdjunct, FeedMaker
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new FoldingFeed((SystemFunctionCall)getExpression(), @out, context);
        }

        private sealed class FoldingFeed : GroundedItemFeed
        {
            private readonly bool fromRight;
            private Function function;
            private Sequence accumulator;
            private readonly List<Item> kept = new List<Item>();

            public FoldingFeed(SystemFunctionCall call, ItemFeed result, XPathContext context) : base(call, result, context)
            {
                // The direction is chosen by the local name of the target function; any name other
                // than fold-right folds from the left.
                fromRight = call.getTargetFunction().getFunctionName().getLocalPart() == "fold-right";
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                SystemFunctionCall call = (SystemFunctionCall)getExpression();
                // The zero value is materialised once per evaluation so that it can be passed back
                // into the function.
                accumulator = SequenceExtent.from(call.getArg(1).iterate(getContext()));
                function = (Function)call.getArg(2).evaluateItem(getContext());
                kept.Clear();
            }

            private void step(Item item)
            {
                // fold-left calls f(accumulator, item) and fold-right calls f(item, accumulator).
                Sequence[] args = fromRight ? new Sequence[] { item, accumulator } : new Sequence[] { accumulator, item };
                // Each result is materialised, because it becomes an argument of the next call.
                accumulator = SequenceExtent.from(function.call(getContext(), args).iterate());
            }

            public override void append(Item item)
            {
                if (hasFailed())
                {
                    return;
                }
                if (fromRight)
                {
                    // Nothing can be computed yet, since fold-right begins with the last item.
                    kept.Add(item);
                    return;
                }
                try
                {
                    step(item);
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }

            public override void close()
            {
                if (!hasFailed())
                {
                    try
                    {
                        // For fold-left the list is empty and this loop does nothing. For
                        // fold-right over (1, 2, 3) with zero 0, it computes f(3, 0), then f(2,
                        // that result), then f(1, that result).
                        for (int i = kept.Count - 1; i >= 0; i--)
                        {
                            step(kept[i]);
                        }
                        processItems(accumulator.iterate(), getNextOutputter());
                    }
                    catch (XPathException e)
                    {
                        dynamicError(e);
                    }
                }
                // The kept items are released even after a failure.
                kept.Clear();
                getNextOutputter().close();
            }
        }
    }
}
