// Plain stand-in for the core engine's NameOfNode: the name of an existing node, read from the node itself.
namespace Saxon.Hej.om
{
    /// <summary>A NodeName that takes its parts from a node.</summary>
    public class NameOfNode : NodeName
    {
        private readonly NodeInfo node;

        private NameOfNode(NodeInfo node)
        {
            this.node = node;
        }

        /// <summary>The name of the node: its own NodeName if it has one, else a name read from the node.</summary>
        public static NodeName makeName(NodeInfo node)
        {
            NodeName name = node.getNodeName();
            return name ?? new NameOfNode(node);
        }

        public string getPrefix()
        {
            return node.getPrefix();
        }

        public string getURI()
        {
            return node.getURI();
        }

        public string getLocalPart()
        {
            return node.getLocalPart();
        }

        public string getDisplayName()
        {
            return node.getDisplayName();
        }

        public StructuredQName getStructuredQName()
        {
            return new StructuredQName(getPrefix(), getURI(), getLocalPart());
        }

        public bool hasFingerprint()
        {
            return node.hasFingerprint();
        }

        public int getFingerprint()
        {
            return node.hasFingerprint() ? node.getFingerprint() : -1;
        }

        public int obtainFingerprint(NamePool namePool)
        {
            return node.hasFingerprint() ? node.getFingerprint() : namePool.allocateFingerprint(getURI(), getLocalPart());
        }

        public override bool Equals(object obj)
        {
            return obj is NodeName n && n.getLocalPart() == getLocalPart() && n.getURI() == getURI();
        }

        public override int GetHashCode()
        {
            return getStructuredQName().GetHashCode();
        }

        public override string ToString()
        {
            return getDisplayName();
        }
    }
}
