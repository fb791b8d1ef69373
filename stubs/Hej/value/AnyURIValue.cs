// Plain stand-in for the core engine's AnyURIValue: only the members that src/ uses.
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:anyURI value.</summary>
    public class AnyURIValue : StringValue
    {
        public AnyURIValue(string value) : base(value == null ? "" : Whitespace.collapseWhitespace(value))
        {
        }

        public override BuiltInAtomicType getPrimitiveType()
        {
            return BuiltInAtomicType.ANY_URI;
        }

        public override bool isUntypedAtomic()
        {
            return false;
        }
    }
}
