// Plain stand-in for the core engine's StringToDouble: only the members that src/ uses.
using System;
using System.Globalization;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>Converts strings to xs:double following the XML Schema 1.0 lexical rules.</summary>
    public class StringToDouble : StringConverter
    {
        private static readonly StringToDouble INSTANCE = new StringToDouble();

        protected StringToDouble()
        {
        }

        public static StringToDouble getInstance()
        {
            return INSTANCE;
        }

        /// <summary>The double for the lexical form (INF, -INF, NaN, decimal or scientific); FormatException if invalid.</summary>
        public virtual double stringToNumber(UnicodeString s)
        {
            string t = Whitespace.trim(s.ToString());
            switch (t)
            {
                case "INF":
                    return double.PositiveInfinity;
                case "-INF":
                    return double.NegativeInfinity;
                case "NaN":
                    return double.NaN;
            }
            if (!isValidNumber(t))
            {
                throw new Saxon.Ejava.lang.NumberFormatException("Invalid double: \"" + t + "\"");
            }
            return double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Digits with an optional sign, point and exponent; nothing else (no "Infinity", no hex).</summary>
        private static bool isValidNumber(string t)
        {
            bool digits = false;
            int i = 0;
            if (i < t.Length && (t[i] == '+' || t[i] == '-'))
            {
                i++;
            }
            while (i < t.Length && char.IsAsciiDigit(t[i]))
            {
                i++;
                digits = true;
            }
            if (i < t.Length && t[i] == '.')
            {
                i++;
                while (i < t.Length && char.IsAsciiDigit(t[i]))
                {
                    i++;
                    digits = true;
                }
            }
            if (!digits)
            {
                return false;
            }
            if (i < t.Length && (t[i] == 'e' || t[i] == 'E'))
            {
                i++;
                if (i < t.Length && (t[i] == '+' || t[i] == '-'))
                {
                    i++;
                }
                int start = i;
                while (i < t.Length && char.IsAsciiDigit(t[i]))
                {
                    i++;
                }
                if (i == start)
                {
                    return false;
                }
            }
            return i == t.Length;
        }

        public override ConversionResult convertString(UnicodeString input)
        {
            try
            {
                return new DoubleValue(stringToNumber(input));
            }
            catch (FormatException)
            {
                return new ValidationFailure("Cannot convert string \"" + input + "\" to double", "FORG0001");
            }
        }
    }
}
