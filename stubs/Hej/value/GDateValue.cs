// Plain stand-in for the core engine's GDateValue and its subclasses: only the members that src/ uses.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>
    /// A value of xs:gYear, xs:gYearMonth, xs:gMonth, xs:gMonthDay or xs:gDay, held as the first instant of
    /// the date it stands for; the parts it lacks come from 1972-12-01 (a leap year, so --02-29 is valid).
    /// Years outside -9999 to 9999 need the full engine.
    /// </summary>
    public sealed class GDateValue : CalendarValue
    {
        // Per type: the lexical pattern (groups year, month, day as present) and the .NET format of the value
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
        public GDateValue(BuiltInAtomicType type, UnicodeString s, ConversionRules rules)
        {
            this.type = type;
            string text = Whitespace.trim(s.ToString());
            Match m = matchLexical(text, FORMS[type].Item1, type.getName());
            local = makeDate(m, text, type.getName(), rules, type == BuiltInAtomicType.G_DAY ? 12 : 1);
        }

        public override BuiltInAtomicType getPrimitiveType() => type;

        public override string getStringValue()
        {
            return format(FORMS[type].Item2) + timezoneString();
        }
    }
}
