/*
 * Counts the items and selected streamed nodes passing through unchanged, and raises a dynamic
 * error once a second one arrives where at most one is allowed, or at close when none arrived
 * where at least one is required. The constructor picks the required cardinality and error code: a
 * CardinalityChecker gives its own cardinality with XPTY0004, and otherwise the called function's
 * local name decides. Nodes and items share accept(), so a streamed node counts as one item, and
 * nothing more is passed on after a failure.
 */
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// Passes the items (and streamed nodes) of a treat-as function call (exactly-one, one-or-more,
    /// zero-or-one) or of a cardinality check straight on, counting them, and reports an error as soon
    /// as there are too many, or at the end if there are too few.
    /// </summary>
    public class CardinalityCheckingFeed : ItemFeed
    {
        private readonly int requiredCardinality;
        private readonly string errorCode;
        /// <summary>
        /// Counts only appended items and node starts; events inside a selected node's subtree go
        /// to the receiver returned by the result feed and never reach accept().
        /// </summary>
        private int count;

        public CardinalityCheckingFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
        {
            if (exp is CardinalityChecker)
            {
                requiredCardinality = ((CardinalityChecker)exp).getRequiredCardinality();
                errorCode = "XPTY0004";
            }
            else
            {
                string name = ((SystemFunctionCall)exp).getTargetFunction().getFunctionName().getLocalPart();
                switch (name)
                {
                    case "exactly-one":
                        requiredCardinality = StaticProperty.EXACTLY_ONE;
                        errorCode = "FORG0005";
                        break;
                    case "one-or-more":
                        requiredCardinality = StaticProperty.ALLOWS_ONE_OR_MORE;
                        errorCode = "FORG0004";
                        break;
                    case "zero-or-one":
                        requiredCardinality = StaticProperty.ALLOWS_ZERO_OR_ONE;
                        errorCode = "FORG0003";
                        break;
                    default:
                        // Any other function name fails here, when the feed is made, before any
                        // item is seen.
                        throw new XPathException("No cardinality check is known for " + exp.toShortString());
                }
            }
        }

        private bool accept()
        {
            if (hasFailed())
            {
                return false;
            }
            count++;
            // For exactly-one, the second item makes count 2 and allowsMany is false, so the error
            // is raised; for one-or-more, allowsMany is true and counting carries on.
            if (count > 1 && !Cardinality.allowsMany(requiredCardinality))
            {
                dynamicError(new XPathException("A sequence of more than one item is not allowed as the result of "
                                                + getExpression().toShortString(), errorCode));
                return false;
            }
            return true;
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            return accept() ? getResultFeed().startSelectedParentNode(node, locationId) : null;
        }

        public override void endSelectedParentNode(Location locationId)
        {
            // If the start of this node was rejected, the feed has already failed, so its end is
            // held back as well.
            if (!hasFailed())
            {
                getResultFeed().endSelectedParentNode(locationId);
            }
        }

        public override void append(Item item)
        {
            if (accept())
            {
                getNextOutputter().append(item);
            }
        }

        public override void close()
        {
            // The hasFailed test keeps a feed that already reported too many items from also
            // reporting an empty result.
            if (count == 0 && !hasFailed() && !Cardinality.allowsZero(requiredCardinality))
            {
                dynamicError(new XPathException("An empty sequence is not allowed as the result of "
                                                + getExpression().toShortString(), errorCode));
            }
            getNextOutputter().close();
        }
    }
}
