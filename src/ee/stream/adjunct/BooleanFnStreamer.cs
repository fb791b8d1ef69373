/*
 * Collects the effective boolean value of the streamed argument in one feed per evaluation. A node
 * that arrives first decides the result at once and may stop the stream early. An atomic first
 * item is held until close, and a second item after it is an error. The fields record the held
 * item, whether a result has been sent, and whether the output is already closed; open resets all
 * three so that each evaluation starts afresh.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:boolean(): the effective boolean value of the streamed argument. It is
    /// true as soon as a node arrives first, so reading can stop then; otherwise it is decided by the
    /// single atomic value (or the empty sequence) at the end.
    /// </summary>
    public class BooleanFnStreamer : StreamingAdjunct, FeedMaker
    {
        /// <summary>Whether the result is the negation of the effective boolean value (fn:not).</summary>
        protected internal virtual bool isNegated()
        {
            return false;
        }

        public override FeedMaker getFeedMaker(int arg)
        {
            // Only argument 0 is handled by this feed; other arguments get the default feed maker.
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new EffectiveBooleanValueFeed(getExpression(), @out, context, watchManager, isNegated());
        }

        private sealed class EffectiveBooleanValueFeed : ItemFeed
        {
            private readonly WatchManager watchManager;
            private readonly bool negated;
            private Item first;
            private bool decided;
            private bool closed;

            public EffectiveBooleanValueFeed(Expression exp, ItemFeed result, XPathContext context,
                                             WatchManager watchManager, bool negated) : base(exp, result, context)
            {
                this.watchManager = watchManager;
                this.negated = negated;
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                first = null;
                decided = false;
                closed = false;
            }

            private void deliver(bool value)
            {
                decided = true;
                // The comparison acts as an exclusive or: a value of true with negation gives
                // false, and false with negation gives true.
                getNextOutputter().append(BooleanValue.get(value != negated));
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                // A streamed parent node counts as one item, and returning null means the node's
                // content is not read.
                append(node);
                return null;
            }

            public override void append(Item item)
            {
                if (decided || hasFailed())
                {
                    return;
                }
                if (first == null && item is NodeInfo)
                {
                    deliver(true);
                    // Early exit needs a watch manager that allows it and a terminator. The closed
                    // flag stops close from closing the output a second time.
                    if (watchManager != null && watchManager.allowsEarlyExit() && getTerminator() != null)
                    {
                        closed = true;
                        getNextOutputter().close();
                        getTerminator().terminate();
                    }
                }
                else if (first == null)
                {
                    first = item;
                }
                else
                {
                    // Reached when an atomic value arrived first and any further item follows, for
                    // example (1, 2) or ("a", a node).
                    dynamicError(new XPathException(
                        "Effective boolean value is not defined for a sequence of two or more items starting with an atomic value",
                        "FORG0006"));
                }
            }

            public override void close()
            {
                // Skipped when a node has already decided the result or an error has been
                // reported.
                if (!decided && !hasFailed())
                {
                    try
                    {
                        deliver(ExpressionTool.effectiveBooleanValue(first));
                    }
                    catch (XPathException e)
                    {
                        dynamicError(e);
                    }
                }
                if (!closed)
                {
                    getNextOutputter().close();
                }
            }
        }
    }
}
