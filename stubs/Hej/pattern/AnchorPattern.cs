// Plain stand-in for the core engine's AnchorPattern: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>The pattern ".": it matches the anchor node.</summary>
    public class AnchorPattern : Pattern
    {
        private static readonly AnchorPattern THE_INSTANCE = new AnchorPattern();

        public static AnchorPattern getInstance()
        {
            return THE_INSTANCE;
        }

        protected internal AnchorPattern()
        {
        }

        public override bool matches(Item item, XPathContext context)
        {
            throw new NotSupportedException("matching the anchor pattern without an anchor: needs the full engine, which this stand-in does not contain");
        }

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context)
        {
            return anchor == null || node.Equals(anchor);
        }

        public override ItemType getItemType()
        {
            return AnyNodeTest.getInstance();
        }

        public override string ToString()
        {
            return ".";
        }
    }
}
