// Plain stand-in for the core engine's pattern "P1 intersect P2": only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>The pattern "P1 intersect P2": an item matches when it matches both.</summary>
    public class IntersectPattern : Pattern
    {
        private readonly Pattern p1;
        private readonly Pattern p2;

        public IntersectPattern(Pattern p1, Pattern p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }

        public override bool matches(Item item, XPathContext context)
        {
            return p1.matches(item, context) && p2.matches(item, context);
        }

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context)
        {
            return p1.matchesBeneathAnchor(node, anchor, context) && p2.matchesBeneathAnchor(node, anchor, context);
        }

        public override bool isMotionless()
        {
            return p1.isMotionless() && p2.isMotionless();
        }

        public override ItemType getItemType()
        {
            return p1.getItemType();
        }
    }
}
