using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for atomization: each item of the streamed operand is replaced by its typed
    /// value; a streamed node is first copied (with its type annotations), since its typed value
    /// depends on its whole content.
    /// </summary>
    public class AtomizerAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new AtomizingFeed(getExpression(), outputItemFeed, context, false);
        }

        /// <summary>
        /// Atomizes each item it is sent. With <c>singleton</c> set, at most one atomic value is
        /// allowed in all, and an empty result is allowed only if the expression allows it.
        /// </summary>
        internal sealed class AtomizingFeed : GroundedItemFeed
        {
            private readonly bool singleton;
            private int count;

            public AtomizingFeed(Expression exp, ItemFeed result, XPathContext context, bool singleton)
                : base(exp, result, context)
            {
                this.singleton = singleton;
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                count = 0;
            }

            public override void append(Item item)
            {
                if (hasFailed())
                {
                    return;
                }
                try
                {
                    foreach (AtomicValue value in item.atomize())
                    {
                        if (singleton && ++count > 1)
                        {
                            throw new XPathException("A sequence of more than one item is not allowed as the result of "
                                                     + getExpression().toShortString(), "XPTY0004");
                        }
                        getNextOutputter().append(value);
                    }
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }

            public override void close()
            {
                if (singleton && count == 0 && !hasFailed() && !Cardinality.allowsZero(getExpression().getCardinality()))
                {
                    dynamicError(new XPathException("An empty sequence is not allowed as the result of "
                                                    + getExpression().toShortString(), "XPTY0004"));
                }
                getNextOutputter().close();
            }
        }
    }
}
