// Plain stand-in for the core engine's DateValue: only the members that src/ uses.
using System;
using System.Text.RegularExpressions;
using Saxon.Hej.expr;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:date value.</summary>
    public sealed class DateValue : CalendarValue
    {
        private static readonly Regex LEXICAL = new Regex("^" + YEAR + "-(?<month>[0-9]{2})-(?<day>[0-9]{2})" + TIMEZONE_PATTERN + "\\z");

        /// <summary>Parses the lexical form yyyy-mm-dd with an optional timezone, year 0000 where the rules allow it (FORG0001 if invalid).</summary>
        public DateValue(UnicodeString s, ConversionRules rules = null)
        {
            string text = Whitespace.trim(s.ToString());
            local = makeDate(matchLexical(text, LEXICAL, "date"), text, "date", rules);
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DATE;

        /// <summary>The dateTime at the start of this date, with the same timezone.</summary>
        public DateTimeValue toDateTime()
        {
            return new DateTimeValue(local, tzMinutes, cycles);
        }

        /// <summary>The duration from other to this date; a missing timezone is taken as UTC when there is no context.</summary>
        public DayTimeDurationValue subtract(DateValue other, XPathContext context)
        {
            if (context != null && (!hasTimezone() || !other.hasTimezone()))
            {
                throw new NotSupportedException("DateValue.subtract with the implicit timezone of a dynamic context: needs the full engine, which this stand-in does not contain");
            }
            return DayTimeDurationValue.fromTicks(toUtc(0) - other.toUtc(0));
        }

        public override string getStringValue()
        {
            return format("yyyy-MM-dd") + timezoneString();
        }
    }
}
