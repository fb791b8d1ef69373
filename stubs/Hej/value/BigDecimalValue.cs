// Plain stand-in for the core engine's BigDecimalValue: only the members that src/ uses.
using System.Globalization;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An xs:decimal value held as an arbitrary-precision decimal.</summary>
    public class BigDecimalValue : DecimalValue
    {
        private readonly BigDecimal value;

        public BigDecimalValue(BigDecimal value)
        {
            this.value = value;
        }

        public BigDecimalValue(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new Saxon.Hej.trans.XPathException("Cannot convert double " + value + " to decimal", "FOCA0002");
            }
            this.value = BigDecimal.FromDouble(value);
        }

        /// <summary>Parses the lexical form of an xs:decimal (no exponent); a ValidationFailure if invalid.</summary>
        public static ConversionResult makeDecimalValue(string @in, bool validate)
        {
            // This stub ignores the validate argument and always checks the lexical form. In
            // Saxon, passing false lets a caller skip validation of a string already known to be
            // valid.
            string s = Whitespace.trim(@in);
            bool ok = s.Length > 0;
            bool digit = false;
            for (int i = 0; i < s.Length && ok; i++)
            {
                char c = s[i];
                if (c >= '0' && c <= '9')
                {
                    digit = true;
                }
                else if (!((c == '+' || c == '-') && i == 0) && c != '.')
                {
                    ok = false;
                }
            }
            if (!ok || !digit || s.IndexOf('.') != s.LastIndexOf('.'))
            {
                return new ValidationFailure("Cannot convert string \"" + @in + "\" to xs:decimal: invalid lexical form", "FORG0001");
            }
            return new BigDecimalValue(BigDecimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        /// <summary>Appends the canonical lexical form of a decimal (no exponent, no trailing zeros).</summary>
        public static Saxon.Ejava.lang.StringBuilder decimalToString(BigDecimal value, Saxon.Ejava.lang.StringBuilder fsb)
        {
            return fsb.append(value.ToString());
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DECIMAL;
        public override string getStringValue() => value.ToString();
        public override BigDecimal getDecimalValue() => value;
        public override double getDoubleValue() => (double)value;
        public override long longValue() => (long)BigDecimal.Truncate(value);
        public override bool isWholeNumber() => value.IsInteger;
        public override int signum() => value.Sign;
        public override NumericValue ceiling() => new BigDecimalValue(BigDecimal.Ceiling(value));
        public override NumericValue floor() => new BigDecimalValue(BigDecimal.Floor(value));

        public override BigDecimalValue round(int scale)
        {
            // half towards positive infinity: floor(value * 10^scale + 0.5) / 10^scale
            BigDecimal factor = BigDecimal.Pow10(scale);
            BigDecimal half = BigDecimal.Parse("0.5");
            return new BigDecimalValue(BigDecimal.Floor(value * factor + half) / factor);
        }
    }
}
