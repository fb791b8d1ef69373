// Plain stand-in for the core engine's NumericValue: only the members that src/ uses.
using System;
using System.Globalization;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>A numeric value: integer, decimal, float or double.</summary>
    public abstract class NumericValue : AtomicValue
    {
        public abstract double getDoubleValue();

        public virtual float getFloatValue()
        {
            return (float)getDoubleValue();
        }

        /// <summary>The value as a decimal; fails (FOCA0002) for NaN and infinities.</summary>
        public abstract BigDecimal getDecimalValue();

        /// <summary>The value as a long, truncating any fraction.</summary>
        public abstract long longValue();

        public abstract bool isWholeNumber();

        public abstract int signum();

        public abstract NumericValue ceiling();

        public abstract NumericValue floor();

        /// <summary>Rounds half towards positive infinity, to the given number of decimal places.</summary>
        public abstract NumericValue round(int scale);

        public override bool effectiveBooleanValue()
        {
            return !isNaN() && signum() != 0;
        }

        /// <summary>Compares two numbers: exactly for integers and decimals, as doubles otherwise.</summary>
        public virtual int compareTo(NumericValue other)
        {
            if (this is DecimalValue && other is DecimalValue)
            {
                return getDecimalValue().CompareTo(other.getDecimalValue());
            }
            return getDoubleValue().CompareTo(other.getDoubleValue());
        }

        public virtual int compareTo(long other)
        {
            if (this is DecimalValue)
            {
                return getDecimalValue().CompareTo((BigDecimal)other);
            }
            return getDoubleValue().CompareTo((double)other);
        }

        /// <summary>Parses a numeric literal: with an exponent a double, with a point a decimal, else an integer; NaN if not a number.</summary>
        public static NumericValue parseNumber(string s)
        {
            s = s.Trim();
            try
            {
                if (s.IndexOf('e') >= 0 || s.IndexOf('E') >= 0)
                {
                    return new DoubleValue(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
                }
                if (s.IndexOf('.') >= 0)
                {
                    return new BigDecimalValue(BigDecimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
                }
                return IntegerValue.makeIntegerValue(System.Numerics.BigInteger.Parse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
                return DoubleValue.NaN;
            }
        }

        /// <summary>Equal numbers of any numeric type get equal keys.</summary>
        public override AtomicMatchKey getXPathMatchKey(StringCollator collator, int implicitTimezone)
        {
            if (isNaN())
            {
                return new ValueKey(StandardNames.XS_DOUBLE, double.NaN);
            }
            double d = getDoubleValue();
            if (isWholeNumber() && Math.Abs(d) < 9e18)
            {
                return new ValueKey(StandardNames.XS_DECIMAL, longValue());
            }
            if (this is DecimalValue)
            {
                BigDecimal dec = getDecimalValue();
                if (BigDecimal.FromDouble(d) == dec)
                {
                    return new ValueKey(StandardNames.XS_DOUBLE, d);
                }
                return new ValueKey(StandardNames.XS_DECIMAL, dec);
            }
            return new ValueKey(StandardNames.XS_DOUBLE, d);
        }

        public override bool Equals(object obj)
        {
            return obj is NumericValue n && !isNaN() && !n.isNaN() && compareTo(n) == 0;
        }

        public override int GetHashCode()
        {
            return getDoubleValue().GetHashCode();
        }
    }
}
