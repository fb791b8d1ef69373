// Plain stand-in for the core engine's IntegerValue: only the members that src/ uses.
using System;
using System.Globalization;
using System.Numerics;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An xs:integer value (or a value of a subtype of xs:integer).</summary>
    public abstract class IntegerValue : DecimalValue
    {
        public abstract BigInteger asBigInteger();

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.INTEGER;
        public override string getStringValue() => asBigInteger().ToString(CultureInfo.InvariantCulture);
        public override BigDecimal getDecimalValue() => asBigInteger();
        public override double getDoubleValue() => (double)asBigInteger();
        public override bool isWholeNumber() => true;
        public override int signum() => asBigInteger().Sign;
        public override NumericValue ceiling() => this;
        public override NumericValue floor() => this;

        public override NumericValue round(int scale)
        {
            if (scale >= 0)
            {
                return this;
            }
            // half towards positive infinity: floor((2v + factor) / (2 factor)) * factor
            BigInteger factor = BigInteger.Pow(10, -scale);
            BigInteger a = asBigInteger() * 2 + factor;
            BigInteger b = factor * 2;
            BigInteger q = BigInteger.DivRem(a, b, out BigInteger rem);
            if (!rem.IsZero && a.Sign < 0)
            {
                q -= 1;
            }
            BigInteger rounded = q * factor;
            return makeIntegerValue(rounded);
        }

        public NumericValue abs()
        {
            return signum() < 0 ? makeIntegerValue(BigInteger.Negate(asBigInteger())) : this;
        }

        /// <summary>The value as a subscript (1-based position) if it is in the range 1 to int.MaxValue, else -1.</summary>
        public int asSubscript()
        {
            BigInteger v = asBigInteger();
            return v >= 1 && v <= int.MaxValue ? (int)v : -1;
        }

        public static IntegerValue makeIntegerValue(BigInteger value)
        {
            if (value >= long.MinValue && value <= long.MaxValue)
            {
                return new Int64Value((long)value);
            }
            return new BigIntegerValue(value);
        }

        /// <summary>Converts a double to an integer, truncating; FOCA0002 for NaN or infinity.</summary>
        public static IntegerValue fromDouble(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new Saxon.Hej.trans.XPathException("Cannot convert double " + value + " to integer", "FOCA0002");
            }
            return makeIntegerValue(new BigInteger(Math.Truncate(value)));
        }

        /// <summary>Parses the lexical form of an xs:integer; a ValidationFailure if it is invalid.</summary>
        public static ConversionResult stringToInteger(string s)
        {
            string t = Whitespace.trim(s);
            int start = t.Length > 0 && (t[0] == '+' || t[0] == '-') ? 1 : 0;
            bool ok = t.Length > start;
            for (int i = start; i < t.Length && ok; i++)
            {
                ok = t[i] >= '0' && t[i] <= '9';
            }
            if (!ok)
            {
                return new ValidationFailure("Cannot convert string \"" + s + "\" to an integer", "FORG0001");
            }
            return makeIntegerValue(BigInteger.Parse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
        }

        /// <summary>The lower bound of the value space of a built-in integer subtype (or of the built-in type a type restricts), or null.</summary>
        public static IntegerValue getMinInclusive(SchemaType type)
        {
            BigInteger? min = bounds(builtInIntegerType(type)).Item1;
            return min.HasValue ? makeIntegerValue(min.Value) : null;
        }

        /// <summary>The upper bound of the value space of a built-in integer subtype (or of the built-in type a type restricts), or null.</summary>
        public static IntegerValue getMaxInclusive(SchemaType type)
        {
            BigInteger? max = bounds(builtInIntegerType(type)).Item2;
            return max.HasValue ? makeIntegerValue(max.Value) : null;
        }

        /// <summary>True if the value lies in the value space of the given built-in integer type.</summary>
        public static bool checkRange(long value, BuiltInAtomicType type)
        {
            return checkBigRange(new BigInteger(value), type);
        }

        public static bool checkBigRange(BigInteger value, BuiltInAtomicType type)
        {
            (BigInteger? min, BigInteger? max) = bounds(type);
            return (!min.HasValue || value >= min.Value) && (!max.HasValue || value <= max.Value);
        }

        private static BuiltInAtomicType builtInIntegerType(SchemaType type)
        {
            for (SchemaType t = type; t != null; t = t.getBaseType())
            {
                if (t is BuiltInAtomicType b)
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>The bounds of the value space of a built-in integer type; each may be absent.</summary>
        private static (BigInteger?, BigInteger?) bounds(BuiltInAtomicType type)
        {
            if (type == null || !type.derivesFrom(BuiltInAtomicType.INTEGER))
            {
                return (null, null);
            }
            BigInteger? min = null, max = null;
            for (BuiltInAtomicType t = type; t != BuiltInAtomicType.INTEGER; t = (BuiltInAtomicType)t.getBaseType())
            {
                (BigInteger? lo, BigInteger? hi) = ownBounds(t);
                if (lo.HasValue && (!min.HasValue || lo.Value > min.Value))
                {
                    min = lo;
                }
                if (hi.HasValue && (!max.HasValue || hi.Value < max.Value))
                {
                    max = hi;
                }
            }
            return (min, max);
        }

        private static (BigInteger?, BigInteger?) ownBounds(BuiltInAtomicType t)
        {
            if (t == BuiltInAtomicType.NON_POSITIVE_INTEGER) return (null, 0);
            if (t == BuiltInAtomicType.NEGATIVE_INTEGER) return (null, -1);
            if (t == BuiltInAtomicType.LONG) return (long.MinValue, long.MaxValue);
            if (t == BuiltInAtomicType.INT) return (int.MinValue, int.MaxValue);
            if (t == BuiltInAtomicType.SHORT) return (short.MinValue, short.MaxValue);
            if (t == BuiltInAtomicType.BYTE) return (sbyte.MinValue, sbyte.MaxValue);
            if (t == BuiltInAtomicType.NON_NEGATIVE_INTEGER) return (0, null);
            if (t == BuiltInAtomicType.POSITIVE_INTEGER) return (1, null);
            if (t == BuiltInAtomicType.UNSIGNED_LONG) return (0, ulong.MaxValue);
            if (t == BuiltInAtomicType.UNSIGNED_INT) return (0, uint.MaxValue);
            if (t == BuiltInAtomicType.UNSIGNED_SHORT) return (0, ushort.MaxValue);
            if (t == BuiltInAtomicType.UNSIGNED_BYTE) return (0, byte.MaxValue);
            return (null, null);
        }
    }
}
