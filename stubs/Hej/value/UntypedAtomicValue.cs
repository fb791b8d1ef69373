// Plain stand-in for the core engine's UntypedAtomicValue: only the members that src/ and other stand-ins use.
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:untypedAtomic value (such as the typed value of an unvalidated node).</summary>
    public sealed class UntypedAtomicValue : StringValue
    {
        public UntypedAtomicValue(string value) : base(value, BuiltInAtomicType.UNTYPED_ATOMIC)
        {
        }

        public UntypedAtomicValue(UnicodeString value) : base(value, BuiltInAtomicType.UNTYPED_ATOMIC)
        {
        }
    }
}
