// Plain stand-in for the core engine's NodeTestPattern: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>A pattern consisting of a single node test.</summary>
    public class NodeTestPattern : Pattern
    {
        private readonly NodeTest nodeTest;

        public NodeTestPattern(NodeTest test)
        {
            nodeTest = test;
        }

        public override bool matches(Item item, XPathContext context)
        {
            return item is NodeInfo node && nodeTest.test(node);
        }

        public override ItemType getItemType()
        {
            return nodeTest;
        }

        public override double getDefaultPriority()
        {
            return nodeTest.getDefaultPriority();
        }

        public override string ToString()
        {
            return nodeTest.ToString();
        }
    }
}
