// Plain stand-in for the core engine's Int64Value: only the members that src/ uses.
using System.Numerics;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An integer value that fits in a long.</summary>
    public class Int64Value : IntegerValue
    {
        public static readonly Int64Value ZERO = new Int64Value(0);
        public static readonly Int64Value PLUS_ONE = new Int64Value(1);

        private readonly long value;

        public Int64Value(long value)
        {
            this.value = value;
        }

        /// <summary>An integer labelled with a subtype of xs:integer, without a range check.</summary>
        public Int64Value(long value, AtomicType type) : this(value, type, false)
        {
        }

        /// <summary>An integer labelled with a subtype of xs:integer; with check, the value must lie in the type's range (FORG0001).</summary>
        public Int64Value(long value, AtomicType type, bool check)
        {
            this.value = value;
            typeLabel = type;
            if (check && type is BuiltInAtomicType b && !checkRange(value, b))
            {
                throw new XPathException("Integer value " + value + " is out of range for type " + type.getDisplayName(), "FORG0001");
            }
        }

        public static Int64Value makeIntegerValue(long value)
        {
            return new Int64Value(value);
        }

        /// <summary>An integer labelled with the given subtype, without a range check.</summary>
        public static Int64Value makeDerived(long value, AtomicType type)
        {
            return new Int64Value(value, type, false);
        }

        public override BigInteger asBigInteger() => value;
        public override long longValue() => value;
        public override double getDoubleValue() => value;
        public override string getStringValue() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override int signum() => value.CompareTo(0L);

        public override int compareTo(long other)
        {
            return value.CompareTo(other);
        }
    }
}
