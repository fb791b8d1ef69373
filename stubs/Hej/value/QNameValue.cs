// Plain stand-in for the core engine's QNameValue: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:QName value.</summary>
    public class QNameValue : QualifiedNameValue
    {
        public QNameValue(string prefix, string uri, string localName) : base(new StructuredQName(prefix ?? "", uri ?? "", localName))
        {
        }

        public QNameValue(StructuredQName qName, AtomicType typeLabel) : base(qName)
        {
            this.typeLabel = typeLabel;
        }

        public override BuiltInAtomicType getPrimitiveType()
        {
            return BuiltInAtomicType.QNAME;
        }
    }
}
