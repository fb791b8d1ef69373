// Plain stand-in for the core engine's DoubleValue: only the members that src/ uses.
using System;
using System.Globalization;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An xs:double value.</summary>
    public class DoubleValue : NumericValue
    {
        public static readonly DoubleValue NaN = new DoubleValue(double.NaN);

        private readonly double value;

        public DoubleValue(double value)
        {
            this.value = value;
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DOUBLE;
        public override double getDoubleValue() => value;
        public override bool isNaN() => double.IsNaN(value);
        public override bool isWholeNumber() => !double.IsInfinity(value) && value == Math.Floor(value);
        public override int signum() => double.IsNaN(value) ? 0 : Math.Sign(value);
        public override NumericValue ceiling() => new DoubleValue(Math.Ceiling(value));
        public override NumericValue floor() => new DoubleValue(Math.Floor(value));

        public override NumericValue round(int scale)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value == 0)
            {
                return this;
            }
            double factor = Math.Pow(10, scale);
            return new DoubleValue(Math.Floor(value * factor + 0.5) / factor);
        }

        public override long longValue()
        {
            return (long)value;
        }

        public override BigDecimal getDecimalValue()
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new XPathException("Cannot convert double " + getStringValue() + " to decimal", "FOCA0002");
            }
            return BigDecimal.FromDouble(value);
        }

        public override string getStringValue()
        {
            return doubleToString(value);
        }

        /// <summary>The XML Schema canonical form: always a mantissa and exponent, e.g. 1.0E0, -2.5E-10, INF, NaN.</summary>
        public override UnicodeString getCanonicalLexicalRepresentation()
        {
            return StringView.of(canonical(value));
        }

        internal static string canonical(double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                return doubleToString(d);
            }
            if (d == 0)
            {
                return BitConverter.DoubleToInt64Bits(d) < 0 ? "-0.0E0" : "0.0E0";
            }
            // shortest round-trip digits, then laid out as d.dddE[-]n
            string r = d.ToString("R", CultureInfo.InvariantCulture);
            bool neg = r.StartsWith("-");
            string digits = r.TrimStart('-');
            int exp = 0;
            int e = digits.IndexOfAny(new[] { 'E', 'e' });
            if (e >= 0)
            {
                exp = int.Parse(digits.Substring(e + 1), CultureInfo.InvariantCulture);
                digits = digits.Substring(0, e);
            }
            int point = digits.IndexOf('.');
            string intPart = point < 0 ? digits : digits.Substring(0, point);
            string frac = point < 0 ? "" : digits.Substring(point + 1);
            string all = intPart + frac;
            int lead = all.Length - all.TrimStart('0').Length;
            exp += intPart.Length - 1 - lead;
            all = all.TrimStart('0').TrimEnd('0');
            if (all.Length == 0)
            {
                all = "0";
            }
            return (neg ? "-" : "") + all.Substring(0, 1) + "." + (all.Length > 1 ? all.Substring(1) : "0") + "E" + exp.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The XPath string form of a double: plain notation for 1e-6 &lt;= |d| &lt; 1e6, else scientific.</summary>
        internal static string doubleToString(double d)
        {
            if (double.IsNaN(d))
            {
                return "NaN";
            }
            if (double.IsPositiveInfinity(d))
            {
                return "INF";
            }
            if (double.IsNegativeInfinity(d))
            {
                return "-INF";
            }
            if (d == 0)
            {
                return BitConverter.DoubleToInt64Bits(d) < 0 ? "-0" : "0";
            }
            double abs = Math.Abs(d);
            if (abs >= 1e-6 && abs < 1e6)
            {
                return ((BigDecimal)decimal.Parse(d.ToString("R", CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture)).ToString();
            }
            // same layout as the canonical form: d.dddE[-]n
            return canonical(d);
        }
    }
}
