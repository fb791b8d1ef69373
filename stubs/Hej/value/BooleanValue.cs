// Plain stand-in for the core engine's BooleanValue: only the members that src/ uses.
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:boolean value; there are just the two instances TRUE and FALSE.</summary>
    public sealed class BooleanValue : AtomicValue
    {
        public static readonly BooleanValue TRUE = new BooleanValue(true);
        public static readonly BooleanValue FALSE = new BooleanValue(false);

        private readonly bool value;

        private BooleanValue(bool value)
        {
            this.value = value;
        }

        public static BooleanValue get(bool value)
        {
            return value ? TRUE : FALSE;
        }

        public bool getBooleanValue()
        {
            return value;
        }

        public override bool effectiveBooleanValue()
        {
            return value;
        }

        public override BuiltInAtomicType getPrimitiveType()
        {
            return BuiltInAtomicType.BOOLEAN;
        }

        public override string getStringValue()
        {
            return value ? "true" : "false";
        }

        public override bool Equals(object obj)
        {
            return obj is BooleanValue b && b.value == value;
        }

        public override int GetHashCode()
        {
            return value ? 1 : 0;
        }
    }
}
