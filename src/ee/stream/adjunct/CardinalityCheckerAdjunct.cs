using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a cardinality check: the items of the operand are passed through,
    /// counted, and rejected as soon as there are too many, or at the end if there are too few.
    /// </summary>
    public class CardinalityCheckerAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new CardinalityCheckingFeed(getExpression(), outputItemFeed, context);
        }
    }
}
