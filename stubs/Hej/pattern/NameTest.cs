// Plain stand-in for the core engine's NameTest: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.pattern
{
    /// <summary>A node test that matches nodes of one kind with one expanded name.</summary>
    public class NameTest : NodeTest
    {
        private readonly int nodeKind;
        private readonly int fingerprint;
        private readonly string uri;
        private readonly string localName;

        public NameTest(int nodeKind, int fingerprint, NamePool namePool)
        {
            this.nodeKind = nodeKind;
            this.fingerprint = fingerprint;
            uri = namePool.getURI(fingerprint);
            localName = namePool.getLocalName(fingerprint);
        }

        public NameTest(int nodeKind, string uri, string localName, NamePool namePool)
        {
            this.nodeKind = nodeKind;
            this.uri = uri ?? "";
            this.localName = localName;
            fingerprint = namePool.allocateFingerprint(this.uri, localName);
        }

        /// <summary>
        /// Unlike Saxon's NameTest, this stub does not override getRequiredNodeNames, so it gives
        /// empty, as if any name could match, instead of this fingerprint.
        /// </summary>
        public int getFingerprint()
        {
            return fingerprint;
        }

        public override UType getUType()
        {
            return uTypeOfKind(nodeKind);
        }

        public override bool matches(int kind, NodeName name, SchemaType annotation)
        {
            if (kind != nodeKind || name == null)
            {
                return false;
            }
            if (name.hasFingerprint())
            {
                return name.getFingerprint() == fingerprint;
            }
            return name.getLocalPart() == localName && name.hasURI(uri);
        }

        public override bool test(NodeInfo node)
        {
            return node.getNodeKind() == nodeKind && node.getLocalPart() == localName && node.getURI() == uri;
        }

        public override int getPrimitiveType()
        {
            return nodeKind;
        }

        public override double getDefaultPriority()
        {
            return 0.0;
        }

        public override string ToString()
        {
            string q = uri.Length == 0 ? localName : "Q{" + uri + "}" + localName;
            return nodeKind == Type.ATTRIBUTE ? "@" + q : q;
        }
    }
}
