// Plain stand-in for the core engine's AnyNodeTest: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>The node test node(): it matches every node.</summary>
    public sealed class AnyNodeTest : NodeTest
    {
        private static readonly AnyNodeTest THE_INSTANCE = new AnyNodeTest();

        private AnyNodeTest()
        {
        }

        public static AnyNodeTest getInstance()
        {
            return THE_INSTANCE;
        }

        public override UType getUType()
        {
            return UType.ANY_NODE;
        }

        public override bool matches(int nodeKind, NodeName name, SchemaType annotation)
        {
            return true;
        }

        public override bool test(NodeInfo node)
        {
            return true;
        }

        public override double getDefaultPriority()
        {
            return -0.5;
        }

        public override string ToString()
        {
            return "node()";
        }
    }
}
