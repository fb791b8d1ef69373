// Plain stand-in for the core engine's NotationValue: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:NOTATION value: the name of a declared notation.</summary>
    public class NotationValue : QualifiedNameValue
    {
        public NotationValue(string prefix, string uri, string localName) : base(new StructuredQName(prefix ?? "", uri ?? "", localName))
        {
        }

        public override BuiltInAtomicType getPrimitiveType()
        {
            return BuiltInAtomicType.NOTATION;
        }
    }
}
