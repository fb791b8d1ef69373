// Plain stand-in for the core engine's FingerprintedQName: a node name held as a StructuredQName plus an optional fingerprint.
namespace Saxon.Hej.om
{
    /// <summary>A NodeName holding prefix, URI and local part, and a fingerprint when one is known (-1 otherwise).</summary>
    public class FingerprintedQName : NodeName
    {
        private readonly StructuredQName qName;
        private int fingerprint = -1;

        public FingerprintedQName(string prefix, string uri, string localName)
        {
            qName = new StructuredQName(prefix, uri, localName);
        }

        public FingerprintedQName(string prefix, string uri, string localName, int fingerprint)
        {
            qName = new StructuredQName(prefix, uri, localName);
            this.fingerprint = fingerprint;
        }

        public FingerprintedQName(StructuredQName qName, int fingerprint)
        {
            this.qName = qName;
            this.fingerprint = fingerprint;
        }

        public FingerprintedQName(StructuredQName qName, NamePool pool)
        {
            this.qName = qName;
            fingerprint = pool.allocateFingerprint(qName.getURI(), qName.getLocalPart());
        }

        /// <summary>Makes a name from "Q{uri}local" (or "{uri}local"), with no prefix and no fingerprint.</summary>
        public static FingerprintedQName fromEQName(string expandedName)
        {
            return new FingerprintedQName(StructuredQName.fromEQName(expandedName), -1);
        }

        public bool hasFingerprint()
        {
            return fingerprint != -1;
        }

        public int getFingerprint()
        {
            return fingerprint;
        }

        public int obtainFingerprint(NamePool pool)
        {
            if (fingerprint == -1)
            {
                fingerprint = pool.allocateFingerprint(qName.getURI(), qName.getLocalPart());
            }
            return fingerprint;
        }

        public string getDisplayName()
        {
            return qName.getDisplayName();
        }

        public string getPrefix()
        {
            return qName.getPrefix();
        }

        public string getURI()
        {
            return qName.getURI();
        }

        public string getLocalPart()
        {
            return qName.getLocalPart();
        }

        public StructuredQName getStructuredQName()
        {
            return qName;
        }

        public bool hasURI(string ns)
        {
            return qName.hasURI(ns);
        }

        public override bool Equals(object other)
        {
            return other is NodeName n && n.getLocalPart() == getLocalPart() && n.getURI() == getURI();
        }

        public override int GetHashCode()
        {
            return qName.GetHashCode();
        }

        public override string ToString()
        {
            return qName.getDisplayName();
        }
    }
}
