/*
 * Streams count() with a feed that adds one to a counter on each action call and, when the stream
 * closes, emits the total as a single integer.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
	/// Streaming support for count()
	/// </summary>
	public class CountStreamer : InspectionAdjunct, FeedMaker
    {

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
        {

            return new CountingFeed(getExpression(), output, context, this);
        }

        private class CountingFeed : ExistenceFeed
        {
            long count;
            private CountStreamer outerInstance;

            public CountingFeed(Expression expression, ItemFeed output, XPathContext context, CountStreamer outerInstance) : base(expression, output, context)
            {
                this.outerInstance = outerInstance;

                this.count = 0;
            }

            public override void action()
            {
                // The counter is a long, so it overflows only after 2^63−1 actions.
                count++;
            }

            public override void close()
            {
                getNextOutputter().append((Item)Int64Value.makeIntegerValue(count));
                // The counter is reset after the result is written, so a later stream through the
                // same feed starts from zero. For example, three actions emit 3, and the counter
                // is then back at 0.
                count = 0;
                getNextOutputter().close();
            }
        }
    }
}
