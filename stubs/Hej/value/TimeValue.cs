// Plain stand-in for the core engine's TimeValue: only the members that src/ uses.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:time value, held as a time on the reference date 1972-12-31.</summary>
    public sealed class TimeValue : CalendarValue
    {
        private static readonly Regex LEXICAL = new Regex("^([0-9]{2}):([0-9]{2}):([0-9]{2})(?:\\.([0-9]+))?" + TIMEZONE_PATTERN + "\\z");

        /// <summary>Parses the lexical form hh:mm:ss(.s+) with an optional timezone; 24:00:00 is midnight (FORG0001 if invalid).</summary>
        public TimeValue(UnicodeString s)
        {
            string text = Whitespace.trim(s.ToString());
            Match m = matchLexical(text, LEXICAL, "time");
            local = new DateTime(1972, 12, 31).AddTicks(timeOfDay(m, text, "time").Ticks % TimeSpan.TicksPerDay);
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.TIME;

        public override string getStringValue()
        {
            return local.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + fractionString() + timezoneString();
        }
    }
}
