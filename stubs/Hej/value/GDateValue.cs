// Plain stand-in for the core engine's GDateValue and its subclasses: only the members that src/ uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>
    /// A value of xs:gYear, xs:gYearMonth, xs:gMonth, xs:gMonthDay or xs:gDay, held as the first instant of
    /// the date it stands for; the parts it lacks come from 1972-12-01 (a leap year, so --02-29 is valid).
    /// Years outside 1 to 9999 are beyond .NET dates and need the full engine.
    /// </summary>
    public sealed class GDateValue : CalendarValue
    {
        private const string YEAR = "(?<year>-?(?:[1-9][0-9]{4,}|[0-9]{4}))";

        // per type: the lexical pattern (groups year, month, day as present) and the .NET format of the value
        private static readonly Dictionary<BuiltInAtomicType, (Regex, string)> FORMS = new Dictionary<BuiltInAtomicType, (Regex, string)>
        {
            { BuiltInAtomicType.G_YEAR, (lexical(YEAR), "yyyy") },
            { BuiltInAtomicType.G_YEAR_MONTH, (lexical(YEAR + "-(?<month>[0-9]{2})"), "yyyy-MM") },
            { BuiltInAtomicType.G_MONTH, (lexical("--(?<month>[0-9]{2})"), "'--'MM") },
            { BuiltInAtomicType.G_MONTH_DAY, (lexical("--(?<month>[0-9]{2})-(?<day>[0-9]{2})"), "'--'MM-dd") },
            { BuiltInAtomicType.G_DAY, (lexical("---(?<day>[0-9]{2})"), "'---'dd") },
        };

        private readonly BuiltInAtomicType type;

        private static Regex lexical(string body)
        {
            return new Regex("^" + body + TIMEZONE_PATTERN + "\\z");
        }

        /// <summary>True for the five types held by this class.</summary>
        public static bool isGDateType(BuiltInAtomicType type)
        {
            return FORMS.ContainsKey(type);
        }

        /// <summary>Parses the lexical form of one of the five types, with an optional timezone (FORG0001 if invalid).</summary>
        public GDateValue(BuiltInAtomicType type, UnicodeString s)
        {
            this.type = type;
            string text = Whitespace.trim(s.ToString());
            Match m = matchLexical(text, FORMS[type].Item1, type.getName());
            int year = 1972;
            if (m.Groups["year"].Success)
            {
                if (!int.TryParse(m.Groups["year"].Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out year)
                    || year < 1 || year > 9999)
                {
                    throw new NotSupportedException("The year of " + type.getDisplayName() + " \"" + text
                        + "\" is outside 1 to 9999: needs the full engine, which this stand-in does not contain");
                }
            }
            int month = m.Groups["month"].Success ? int.Parse(m.Groups["month"].Value, CultureInfo.InvariantCulture) : (type == BuiltInAtomicType.G_DAY ? 12 : 1);
            int day = m.Groups["day"].Success ? int.Parse(m.Groups["day"].Value, CultureInfo.InvariantCulture) : 1;
            if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                throw invalidLexical(text, type.getName());
            }
            local = new DateTime(year, month, day);
        }

        public override BuiltInAtomicType getPrimitiveType() => type;

        public override string getStringValue()
        {
            return local.ToString(FORMS[type].Item2, CultureInfo.InvariantCulture) + timezoneString();
        }
    }
}
