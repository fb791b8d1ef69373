// Plain stand-in for the core engine's QualifiedNameValue: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.value
{
    /// <summary>An xs:QName or xs:NOTATION value: a prefix, a namespace URI and a local name.</summary>
    public abstract class QualifiedNameValue : AtomicValue
    {
        protected readonly StructuredQName qName;

        protected QualifiedNameValue(StructuredQName qName)
        {
            this.qName = qName;
        }

        public StructuredQName getStructuredQName() => qName;
        public string getPrefix() => qName.getPrefix();
        public string getNamespaceURI() => qName.getURI();
        public string getLocalName() => qName.getLocalPart();

        public override string getStringValue()
        {
            return qName.getDisplayName();
        }

        public override expr.sort.AtomicMatchKey getXPathMatchKey(lib.StringCollator collator, int implicitTimezone)
        {
            return new ValueKey(getPrimitiveType().getFingerprint(), "{" + getNamespaceURI() + "}" + getLocalName());
        }

        public override bool Equals(object obj)
        {
            return obj is QualifiedNameValue q && q.getNamespaceURI() == getNamespaceURI() && q.getLocalName() == getLocalName();
        }

        public override int GetHashCode()
        {
            return (getNamespaceURI() + "}" + getLocalName()).GetHashCode();
        }
    }
}
