// Plain stand-in for the core engine's DateValue: only the members that src/ uses.
using System;
using System.Globalization;
using Saxon.Hej.expr;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:date value.</summary>
    public sealed class DateValue : CalendarValue
    {
        /// <summary>Parses the lexical form yyyy-mm-dd with an optional timezone (FORG0001 if invalid).</summary>
        public DateValue(UnicodeString s)
        {
            string text = Whitespace.trim(s.ToString());
            string date = splitTimezone(text, out int tz);
            if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
            {
                throw new XPathException("Invalid date \"" + text + "\"", "FORG0001");
            }
            local = d;
            tzMinutes = tz;
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DATE;

        /// <summary>The dateTime at the start of this date, with the same timezone.</summary>
        public DateTimeValue toDateTime()
        {
            return new DateTimeValue(local, tzMinutes);
        }

        /// <summary>The duration from other to this date; a missing timezone is taken as UTC when there is no context.</summary>
        public DayTimeDurationValue subtract(DateValue other, XPathContext context)
        {
            if (context != null && (!hasTimezone() || !other.hasTimezone()))
            {
                throw new NotSupportedException("DateValue.subtract with the implicit timezone of a dynamic context: needs the full engine, which this stand-in does not contain");
            }
            return DayTimeDurationValue.fromTicks(toUtc(0).Ticks - other.toUtc(0).Ticks);
        }

        public override string getStringValue()
        {
            return local.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + timezoneString();
        }
    }
}
