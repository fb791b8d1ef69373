// Plain stand-in for the core engine's AncestorQualifiedPattern: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>
    /// A pattern "U/B" or "U//B": a node matches when it matches the base pattern B and its parent
    /// (upwards axis PARENT) or one of its ancestors (upwards axis ANCESTOR) matches the upper pattern U.
    /// </summary>
    public class AncestorQualifiedPattern : Pattern
    {
        private readonly Pattern basePattern;
        private readonly Pattern upperPattern;
        private readonly int upwardsAxis;

        public AncestorQualifiedPattern(Pattern basePattern, Pattern upperPattern, int upwardsAxis)
        {
            this.basePattern = basePattern;
            this.upperPattern = upperPattern;
            this.upwardsAxis = upwardsAxis;
        }

        public Pattern getBasePattern()
        {
            return basePattern;
        }

        public Pattern getUpperPattern()
        {
            return upperPattern;
        }

        public int getUpwardsAxis()
        {
            return upwardsAxis;
        }

        public override bool matches(Item item, XPathContext context)
        {
            return item is NodeInfo node && matchesBeneathAnchor(node, null, context);
        }

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context)
        {
            if (!basePattern.matchesBeneathAnchor(node, anchor, context))
            {
                return false;
            }
            NodeInfo p = node.getParent();
            if (upwardsAxis == AxisInfo.PARENT)
            {
                return p != null && upperPattern.matchesBeneathAnchor(p, anchor, context);
            }
            for (; p != null; p = p.getParent())
            {
                if (upperPattern.matchesBeneathAnchor(p, anchor, context))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool isMotionless()
        {
            return basePattern.isMotionless() && upperPattern.isMotionless();
        }

        public override ItemType getItemType()
        {
            return basePattern.getItemType();
        }
    }
}
