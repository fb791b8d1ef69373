// Plain stand-in for the core engine's NamespaceTest: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>A node test "prefix:*": nodes of one kind whose name is in one namespace.</summary>
    public class NamespaceTest : NodeTest
    {
        private readonly int nodeKind;
        private readonly string uri;

        public NamespaceTest(NamePool pool, int nodeKind, string uri)
        {
            this.nodeKind = nodeKind;
            this.uri = uri;
        }

        public override UType getUType()
        {
            return uTypeOfKind(nodeKind);
        }

        public override bool matches(int kind, NodeName name, SchemaType annotation)
        {
            return kind == nodeKind && name != null && name.hasURI(uri);
        }

        public override int getPrimitiveType()
        {
            return nodeKind;
        }

        public override double getDefaultPriority()
        {
            return -0.25;
        }

        public override string ToString()
        {
            return "Q{" + uri + "}*";
        }
    }
}
