// Plain stand-in for the core engine's NoNamespaceName: a node name with no namespace and no prefix.
namespace Saxon.Hej.om
{
    /// <summary>A NodeName in no namespace, given by its local part alone.</summary>
    public class NoNamespaceName : NodeName
    {
        private readonly string localName;
        private int fingerprint = -1;

        public NoNamespaceName(string localName)
        {
            this.localName = localName;
        }

        public string getPrefix()
        {
            return "";
        }

        public string getURI()
        {
            return "";
        }

        public string getLocalPart()
        {
            return localName;
        }

        public string getDisplayName()
        {
            return localName;
        }

        public StructuredQName getStructuredQName()
        {
            return new StructuredQName("", "", localName);
        }

        public bool hasFingerprint()
        {
            return fingerprint != -1;
        }

        public int getFingerprint()
        {
            return fingerprint;
        }

        public int obtainFingerprint(NamePool namePool)
        {
            if (fingerprint == -1)
            {
                fingerprint = namePool.allocateFingerprint("", localName);
            }
            return fingerprint;
        }

        public override bool Equals(object obj)
        {
            return obj is NodeName n && n.getLocalPart() == localName && n.getURI().Length == 0;
        }

        public override int GetHashCode()
        {
            return getStructuredQName().GetHashCode();
        }

        public override string ToString()
        {
            return localName;
        }
    }
}
