// Plain stand-in for the core engine's DateTimeValue: only the members that src/ uses.
using System;
using System.Text.RegularExpressions;
using Saxon.Hej.expr;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Singulink.Numerics;

namespace Saxon.Hej.value
{
    /// <summary>An xs:dateTime value.</summary>
    public sealed class DateTimeValue : CalendarValue
    {
        public static readonly DateTimeValue EPOCH = new DateTimeValue(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified), 0);

        private static readonly Regex LEXICAL = new Regex("^" + YEAR + "-(?<month>[0-9]{2})-(?<day>[0-9]{2})T([0-9]{2}):([0-9]{2}):([0-9]{2})(?:\\.([0-9]+))?"
                                                          + TIMEZONE_PATTERN + "\\z");

        public DateTimeValue(DateTime local, int tzMinutes, int cycles = 0)
        {
            this.local = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
            this.tzMinutes = tzMinutes;
            this.cycles = cycles;
        }

        /// <summary>
        /// Parses the lexical form yyyy-mm-ddThh:mm:ss(.s+) with an optional timezone, year 0000 where the rules allow it;
        /// T24:00:00 is the first instant of the next day (FORG0001 if invalid).
        /// </summary>
        public DateTimeValue(UnicodeString s, ConversionRules rules)
        {
            string text = Whitespace.trim(s.ToString());
            Match m = matchLexical(text, LEXICAL, "dateTime");
            local = makeDate(m, text, "dateTime", rules).Add(timeOfDay(m, text, "dateTime"));
        }

        /// <summary>The current date and time of the system clock, with the local timezone.</summary>
        public static DateTimeValue now()
        {
            DateTimeOffset n = DateTimeOffset.Now;
            return new DateTimeValue(n.DateTime, (int)n.Offset.TotalMinutes);
        }

        /// <summary>The current date and time; without a dynamic context, that of the system clock.</summary>
        public static DateTimeValue getCurrentDateTime(XPathContext context)
        {
            if (context != null)
            {
                throw new NotSupportedException("DateTimeValue.getCurrentDateTime with a dynamic context: needs the full engine, which this stand-in does not contain");
            }
            return now();
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DATE_TIME;

        /// <summary>The same instant expressed in the given timezone (or, without a timezone, the same local time in it).</summary>
        public DateTimeValue adjustTimezone(int tz)
        {
            if (!hasTimezone())
            {
                return new DateTimeValue(local, tz, cycles);
            }
            return new DateTimeValue(local.AddMinutes(tz - tzMinutes), tz, cycles);
        }

        public DateTimeValue add(DayTimeDurationValue duration)
        {
            return new DateTimeValue(local.AddTicks(duration.getTicks()), tzMinutes, cycles);
        }

        /// <summary>Seconds since 1970-01-01T00:00:00Z (a missing timezone taken as UTC).</summary>
        public BigDecimal secondsSinceEpoch()
        {
            long ticks = toUtc(0) - DateTime.UnixEpoch.Ticks;
            return (BigDecimal)ticks / (BigDecimal)TimeSpan.TicksPerSecond;
        }

        public override string getStringValue()
        {
            return format("yyyy-MM-dd'T'HH:mm:ss") + fractionString() + timezoneString();
        }
    }
}
