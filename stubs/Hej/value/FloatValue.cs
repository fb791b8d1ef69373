// Plain stand-in for the core engine's FloatValue: only the members that src/ uses.
using System;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An xs:float value.</summary>
    public class FloatValue : NumericValue
    {
        public static readonly FloatValue NaN = new FloatValue(float.NaN);

        private readonly float value;

        public FloatValue(float value)
        {
            this.value = value;
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.FLOAT;
        public override float getFloatValue() => value;
        public override double getDoubleValue() => value;
        public override bool isNaN() => float.IsNaN(value);
        public override bool isWholeNumber() => !float.IsInfinity(value) && value == Math.Floor(value);
        public override int signum() => float.IsNaN(value) ? 0 : Math.Sign(value);
        public override NumericValue ceiling() => new FloatValue((float)Math.Ceiling(value));
        public override NumericValue floor() => new FloatValue((float)Math.Floor(value));
        public override long longValue() => (long)value;

        public override NumericValue round(int scale)
        {
            if (float.IsNaN(value) || float.IsInfinity(value) || value == 0)
            {
                return this;
            }
            double factor = Math.Pow(10, scale);
            // For a value from -0.5 up to just below zero, this returns positive zero, while XPath
            // rounding, which the full engine follows, keeps the sign and gives negative zero.
            return new FloatValue((float)(Math.Floor(value * factor + 0.5) / factor));
        }

        public override BigDecimal getDecimalValue()
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                throw new XPathException("Cannot convert float " + getStringValue() + " to decimal", "FOCA0002");
            }
            return BigDecimal.Parse(value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>The XML Schema canonical form: always a mantissa and exponent, e.g. 1.0E0.</summary>
        public override Saxon.Hej.str.UnicodeString getCanonicalLexicalRepresentation()
        {
            return Saxon.Hej.str.StringView.of(DoubleValue.canonical(double.Parse(value.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.CultureInfo.InvariantCulture)));
        }

        public override string getStringValue()
        {
            // Formatted through the shortest round-trip form of the float, then laid out as for doubles.
            return DoubleValue.doubleToString(double.Parse(value.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
