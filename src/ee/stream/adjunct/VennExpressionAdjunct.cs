using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a union, intersection or difference of node sequences. A union of two
    /// operands that can both be turned into streaming patterns is watched as the union of the two
    /// patterns, so that the nodes are selected once each, in document order, as they stream past.
    /// </summary>
    public class VennExpressionAdjunct : StreamingAdjunct
    {
        public override Pattern toStreamingPattern(Saxon.Hej.Configuration config)
        {
            VennExpression venn = (VennExpression)getExpression();
            if (venn.getOperator() != Token.UNION)
            {
                return null;
            }
            Pattern p1 = Streamability.toStreamingPattern(venn.getLhsExpression(), config);
            Pattern p2 = p1 == null ? null : Streamability.toStreamingPattern(venn.getRhsExpression(), config);
            return p2 == null ? null : new UnionPattern(p1, p2);
        }

        /// <summary>A pattern matching the nodes that either of two patterns matches.</summary>
        internal sealed class UnionPattern : Pattern
        {
            private readonly Pattern p1;
            private readonly Pattern p2;

            public UnionPattern(Pattern p1, Pattern p2)
            {
                this.p1 = p1;
                this.p2 = p2;
            }

            public override bool matches(Item item, XPathContext context)
            {
                return p1.matches(item, context) || p2.matches(item, context);
            }

            public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context)
            {
                return p1.matchesBeneathAnchor(node, anchor, context) || p2.matchesBeneathAnchor(node, anchor, context);
            }

            public override bool isMotionless()
            {
                return p1.isMotionless() && p2.isMotionless();
            }

            public override ItemType getItemType()
            {
                return AnyNodeTest.getInstance();
            }

            public override string ToString()
            {
                return p1 + " | " + p2;
            }
        }

        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            if (!Streamability.isIncrementalPosture(Streamability.getPosture(getExpression())))
            {
                return null;
            }
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(getExpression(), getConfiguration(), null);
            if (selection == null)
            {
                return base.getWatchMaker(forGrouping);
            }
            return (watchManager, @out, context) => new Trigger(selection, @out, context);
        }
    }
}
