// Plain stand-in for the core engine's SameNameTest: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>A node test that matches nodes of the same kind and name as a given node.</summary>
    public class SameNameTest : NodeTest
    {
        private readonly NodeInfo origin;

        public SameNameTest(NodeInfo origin)
        {
            this.origin = origin;
        }

        public override UType getUType()
        {
            return uTypeOfKind(origin.getNodeKind());
        }

        public override bool matches(int nodeKind, NodeName name, SchemaType annotation)
        {
            return nodeKind == origin.getNodeKind() && name != null
                && name.getLocalPart() == origin.getLocalPart() && name.getURI() == origin.getURI();
        }

        public override bool test(NodeInfo node)
        {
            return node.getNodeKind() == origin.getNodeKind()
                && node.getLocalPart() == origin.getLocalPart() && node.getURI() == origin.getURI();
        }

        /// <summary>Whether a name is the name of the origin node.</summary>
        public bool matches(StructuredQName name)
        {
            return name.getLocalPart() == origin.getLocalPart() && name.getURI() == origin.getURI();
        }

        public override int getPrimitiveType()
        {
            return origin.getNodeKind();
        }
    }
}
