/*
 * Passes the streamed first argument of insert-before through unchanged, counting both appended
 * items and selected parent nodes as positions. The inserted items are buffered and emitted just
 * before the item whose position equals the second argument. The insertion position and the insert
 * sequence are computed in open. If the stream ends before that position is reached, close emits
 * the inserts before closing the output.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:insert-before(): the items and streamed nodes of the streamed first
    /// argument pass through, and the inserted items are sent just before the item at the given
    /// position (or at the end, if there are fewer items).
    /// </summary>
    public class InsertBeforeStreamer : StreamingAdjunct, FeedMaker
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new InsertingFeed((SystemFunctionCall)getExpression(), @out, context);
        }

        private sealed class InsertingFeed : ItemFeed
        {
            private long insertAt;
            private GroundedValue inserts;
            private long position;
            private bool inserted;

            public InsertingFeed(SystemFunctionCall call, ItemFeed result, XPathContext context) : base(call, result, context)
            {
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                SystemFunctionCall call = (SystemFunctionCall)getExpression();
                // Positions below 1 are raised to 1, so a position of 0 or -5 inserts before the
                // first item.
                insertAt = System.Math.Max(1, ((IntegerValue)call.getArg(1).evaluateItem(getContext())).longValue());
                // The inserts are materialized once per open, so they can be replayed whenever the
                // position is reached.
                inserts = SequenceExtent.from(call.getArg(2).iterate(getContext()));
                position = 0;
                inserted = false;
            }

            private void next()
            {
                // Because the inserted check comes first, position stops advancing after
                // insertion. With insertAt 3, items 1 and 2 pass straight through, and the third
                // call emits the inserts before item 3.
                if (!inserted && ++position == insertAt)
                {
                    inserted = true;
                    processItems(inserts.iterate(), getNextOutputter());
                }
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                // A streamed parent node occupies one position, exactly as an appended item does.
                next();
                return getResultFeed().startSelectedParentNode(node, locationId);
            }

            public override void endSelectedParentNode(Location locationId)
            {
                getResultFeed().endSelectedParentNode(locationId);
            }

            public override void append(Item item)
            {
                next();
                getNextOutputter().append(item);
            }

            public override void close()
            {
                // Handles empty input and any position greater than the item count: in both cases
                // the inserts go at the end.
                if (!inserted)
                {
                    inserted = true;
                    processItems(inserts.iterate(), getNextOutputter());
                }
                getNextOutputter().close();
            }
        }
    }
}
