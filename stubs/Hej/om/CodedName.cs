// Plain stand-in for the core engine's CodedName: a node name given by a name-pool fingerprint and a prefix.
namespace Saxon.Hej.om
{
    /// <summary>A NodeName held as a fingerprint and a prefix; the URI and local part come from the NamePool.</summary>
    public class CodedName : NodeName
    {
        private readonly int fingerprint;
        private readonly string prefix;
        private readonly NamePool pool;

        public CodedName(int fingerprint, string prefix, NamePool pool)
        {
            this.fingerprint = fingerprint;
            this.prefix = prefix ?? "";
            this.pool = pool;
        }

        public string getPrefix()
        {
            return prefix;
        }

        public string getURI()
        {
            return pool.getURI(fingerprint);
        }

        public string getLocalPart()
        {
            return pool.getLocalName(fingerprint);
        }

        public string getDisplayName()
        {
            return prefix.Length == 0 ? getLocalPart() : prefix + ":" + getLocalPart();
        }

        public StructuredQName getStructuredQName()
        {
            return new StructuredQName(prefix, getURI(), getLocalPart());
        }

        public bool hasFingerprint()
        {
            return true;
        }

        public int getFingerprint()
        {
            return fingerprint;
        }

        public int obtainFingerprint(NamePool namePool)
        {
            return fingerprint;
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
