using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Tests
{
    /// <summary>Streaming feeds driven directly with events and items, as the watch pipeline drives them.</summary>
    public class StreamingTests
    {
        /// <summary>The end of the chain: keeps what it is sent.</summary>
        private class Collector : ItemFeed
        {
            public readonly List<Item> items = new List<Item>();

            /// <summary>
            /// The outputter over a Sink only satisfies the base constructor; append keeps every
            /// item here instead of passing it on.
            /// </summary>
            public Collector(XPathContext context)
                : base(new ComplexContentOutputter(new Sink(context.getController().makePipelineConfiguration())), context, true)
            {
            }

            /// <summary>
            /// Open and close do nothing, so a single collector gathers the results of every run
            /// that Compare drives through the feed.
            /// </summary>
            public override void open(Terminator terminator)
            {
            }

            public override void append(Item item)
            {
                items.Add(item);
            }

            public override void close()
            {
            }
        }

        /// <summary>Keeps each tree or parentless node that the grounded feed delivers.</summary>
        private class Grounded : GroundedItemFeed
        {
            public readonly List<Item> items = new List<Item>();

            public Grounded(XPathContext context) : base(new Collector(context), context)
            {
            }

            /// <summary>
            /// Receives each grounded item that would otherwise go to the downstream collector.
            /// </summary>
            public override void append(Item item)
            {
                items.Add(item);
            }
        }

        private static XPathContext Context()
        {
            return new XPathContextMajor(new Controller(new Configuration()));
        }

        [Fact]
        public void StreamedDocumentIsDeliveredAsOneTree()
        {
            var feed = new Grounded(Context());
            feed.startDocument(0);
            feed.startElement(new NoNamespaceName("a"), Untyped.getInstance(), Loc.NONE, 0);
            feed.characters(StringView.of("x"), Loc.NONE, 0);
            feed.endElement();
            feed.endDocument();
            // The document node, its element and its text arrive together as one item, not as
            // separate events.
            Item doc = Assert.Single(feed.items);
            Assert.Equal(Type.DOCUMENT, ((NodeInfo)doc).getNodeKind());
            Assert.Equal("x", doc.getUnicodeStringValue().ToString());
        }

        /// <summary>
        /// Compares the streamed items with the pulled ones through the feed the operator selects,
        /// once for each streamed sequence, opening the same feed again for each; gives each boolean result.
        /// </summary>
        private static IList<bool> Compare(int op, Item[][] runs, params Item[] pulled)
        {
            XPathContext context = Context();
            // The first operand is an empty literal because the feed supplies the streamed items
            // itself; the second operand holds the pulled items.
            var gc = new GeneralComparison(Literal.makeEmptySequence(), op,
                Literal.makeLiteral(SequenceExtent.makeSequenceExtent(new List<Item>(pulled))));
            gc.setAtomicComparer(new GenericAtomicComparer(CodepointCollator.getInstance(), context));
            var result = new Collector(context);
            var wm = new WatchManager(context.getController().makePipelineConfiguration());
            // EQUALS selects the equality feed, NE the inequality feed, and every other operator,
            // such as LT, the minimax feed.
            ItemFeed feed = op == Token.EQUALS ? new GeneralComparisonEqualityFeed(wm, gc, 0, result, context)
                : op == Token.NE ? new GeneralComparisonInequalityFeed(wm, gc, 0, result, context)
                : new GeneralComparisonMinimaxFeed(wm, gc, 0, result, context);
            // Each run reopens the same feed with a fresh terminator. The tests expect one boolean
            // per run, in run order.
            foreach (Item[] streamed in runs)
            {
                feed.open(new Terminator());
                foreach (Item item in streamed)
                {
                    feed.append(item);
                }
                feed.close();
            }
            // Any item that is not a BooleanValue throws InvalidCastException here.
            return result.items.ConvertAll(b => ((BooleanValue)b).getBooleanValue());
        }

        private static IList<bool> Compare(int op, Item[] streamed, params Item[] pulled)
        {
            return Compare(op, new[] { streamed }, pulled);
        }

        [Fact]
        public void UntypedStreamedValueIsCastToThePulledType()
        {
            // "3" is cast to a number, so it equals the pulled 3 and "3" != 3 is false.
            Assert.Equal(new[] { false }, Compare(Token.NE, new Item[] { new UntypedAtomicValue("3") }, new Int64Value(3)));
        }

        [Fact]
        public void PulledUntypedValueIsNotCastToTheTypeOfAnotherPulledValue()
        {
            // The pulled "abc" and 3 are never compared with each other; the streamed "3" equals 3.
            Assert.Equal(new[] { true }, Compare(Token.EQUALS, new Item[] { new UntypedAtomicValue("3") },
                new UntypedAtomicValue("abc"), new Int64Value(3)));
        }

        [Fact]
        public void ReopenedMinimaxFeedReadsThePulledValuesAgain()
        {
            // 5 < 2 is false, and after that 1 < 2 is true.
            Assert.Equal(new[] { false, true }, Compare(Token.LT,
                new[] { new Item[] { new Int64Value(5) }, new Item[] { new Int64Value(1) } }, new Int64Value(2)));
        }

        [Fact]
        public void GroundedMergeGroupDeliversEveryItem()
        {
            XPathContext context = Context();
            Expression call = Literal.makeEmptySequence();
            // Marks the call grounded and motionless, which is the case this test covers.
            Streamability.setPostureAndSweep(call, PostureAndSweep.GROUNDED_AND_MOTIONLESS);
            var streamer = new CurrentMergeGroupStreamer();
            streamer.setExpression(call);
            var result = new Collector(context);
            ItemFeed feed = streamer.makeItemFeed(null, result, context);
            feed.open(new Terminator());
            feed.append(new Int64Value(1));
            feed.append(new Int64Value(2));
            feed.close();
            Assert.Equal(new long[] { 1, 2 }, new[] { ((Int64Value)result.items[0]).longValue(), ((Int64Value)result.items[1]).longValue() });
        }
    }
}
