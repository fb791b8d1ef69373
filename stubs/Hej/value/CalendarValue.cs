// Plain stand-in for the core engine's CalendarValue: only the members that src/ uses.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>A date/time value (xs:dateTime, xs:date ...) with an optional timezone, held in minutes.</summary>
    public abstract class CalendarValue : AtomicValue
    {
        /// <summary>The timezone value that means "no timezone".</summary>
        public const int MISSING_TIMEZONE = int.MinValue;

        /// <summary>Local date and time (the timezone is not applied), its year moved by whole 400-year cycles.</summary>
        protected DateTime local;
        /// <summary>The 400-year cycles to add to the year of local; the Gregorian calendar repeats after each (146097 days).</summary>
        protected int cycles;
        protected int tzMinutes = MISSING_TIMEZONE;

        internal const long CYCLE_TICKS = 146097 * TimeSpan.TicksPerDay;

        public bool hasTimezone()
        {
            return tzMinutes != MISSING_TIMEZONE;
        }

        /// <summary>The instant in UTC, in ticks since 0001-01-01 (negative before), taking a missing timezone as the implicit one.</summary>
        protected long toUtc(int implicitTimezone)
        {
            int tz = hasTimezone() ? tzMinutes : (implicitTimezone == MISSING_TIMEZONE ? 0 : implicitTimezone);
            return local.Ticks + cycles * CYCLE_TICKS - tz * TimeSpan.TicksPerMinute;
        }

        public override AtomicMatchKey getXPathMatchKey(StringCollator collator, int implicitTimezone)
        {
            return new ValueKey(getPrimitiveType().getFingerprint(), toUtc(implicitTimezone));
        }

        /// <summary>
        /// Orders two values of the same primitive type: -1, 0, +1, or SequenceTool.INDETERMINATE_ORDERING.
        /// A missing timezone is taken as the implicit one; without an implicit timezone (MISSING_TIMEZONE)
        /// XML Schema's partial order applies, where a value without a timezone may lie anywhere from
        /// -14:00 to +14:00 of one with a timezone.
        /// </summary>
        public int compareTo(CalendarValue other, int implicitTimezone)
        {
            if (implicitTimezone != MISSING_TIMEZONE || hasTimezone() == other.hasTimezone())
            {
                return toUtc(implicitTimezone).CompareTo(other.toUtc(implicitTimezone));
            }
            if (hasTimezone())
            {
                int c = other.compareTo(this, implicitTimezone);
                return c == SequenceTool.INDETERMINATE_ORDERING ? c : -c;
            }
            long instant = other.toUtc(0);
            if (toUtc(-14 * 60) < instant)
            {
                return -1;
            }
            if (toUtc(14 * 60) > instant)
            {
                return 1;
            }
            return SequenceTool.INDETERMINATE_ORDERING;
        }

        /// <summary>The local date and time in a .NET format, whose "yyyy" stands for the year (which may lie outside 1 to 9999).</summary>
        protected string format(string pattern)
        {
            string year = (local.Year + 400 * cycles).ToString("0000", CultureInfo.InvariantCulture);
            return local.ToString(pattern.Replace("yyyy", "'" + year + "'"), CultureInfo.InvariantCulture);
        }

        /// <summary>The fractional seconds of the local time, as "" or "." and up to seven digits.</summary>
        protected string fractionString()
        {
            long fraction = local.Ticks % TimeSpan.TicksPerSecond;
            return fraction == 0 ? "" : "." + fraction.ToString("0000000", CultureInfo.InvariantCulture).TrimEnd('0');
        }

        protected string timezoneString()
        {
            if (!hasTimezone())
            {
                return "";
            }
            if (tzMinutes == 0)
            {
                return "Z";
            }
            int abs = Math.Abs(tzMinutes);
            return (tzMinutes < 0 ? "-" : "+") + (abs / 60).ToString("00") + ":" + (abs % 60).ToString("00");
        }

        /// <summary>The year of a lexical form: four digits or more without a leading zero, perhaps negative.</summary>
        protected const string YEAR = "(?<year>-?(?:[1-9][0-9]{4,}|[0-9]{4}))";

        /// <summary>An optional timezone suffix of a lexical form: "Z" or an offset from -14:00 to +14:00.</summary>
        protected const string TIMEZONE_PATTERN = "(?:Z|[+-](?:(?:0[0-9]|1[0-3]):[0-5][0-9]|14:00))?";

        /// <summary>Matches a lexical form (whitespace trimmed) and takes its timezone; FORG0001 if it does not match.</summary>
        protected Match matchLexical(string text, Regex pattern, string typeName)
        {
            Match m = pattern.Match(text);
            if (!m.Success)
            {
                throw invalidLexical(text, typeName);
            }
            splitTimezone(text, out tzMinutes);
            return m;
        }

        /// <summary>
        /// The date of a match's groups year, month and day; a part that the form lacks comes from 1972-12-01 (a leap year),
        /// the month from defaultMonth. The year is moved by whole 400-year cycles into 2000 to 2399, and cycles keeps the move.
        /// Year 0000 is valid where the rules allow it (XML Schema 1.1); years beyond -9999 to 9999 need the full engine.
        /// FORG0001 if there is no such date.
        /// </summary>
        protected DateTime makeDate(Match m, string text, string typeName, ConversionRules rules, int defaultMonth = 1)
        {
            int year = 1972;
            if (m.Groups["year"].Success)
            {
                if (!int.TryParse(m.Groups["year"].Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out year)
                    || year < -9999 || year > 9999)
                {
                    throw new NotSupportedException("The year of " + typeName + " \"" + text
                        + "\" is outside -9999 to 9999: needs the full engine, which this stand-in does not contain");
                }
                if (year == 0 && rules?.isAllowYearZero() != true)
                {
                    throw invalidLexical(text, typeName);
                }
                cycles = (int)Math.Floor((year - 2000) / 400.0);
                year -= 400 * cycles;
            }
            int month = m.Groups["month"].Success ? int.Parse(m.Groups["month"].Value, CultureInfo.InvariantCulture) : defaultMonth;
            int day = m.Groups["day"].Success ? int.Parse(m.Groups["day"].Value, CultureInfo.InvariantCulture) : 1;
            if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                throw invalidLexical(text, typeName);
            }
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// The time of day of a match's groups 1 to 4 (hours, minutes, seconds, fraction), seconds kept to seven decimal places;
        /// 24:00:00 is the end of the day (FORG0001 if invalid).
        /// </summary>
        protected static TimeSpan timeOfDay(Match m, string text, string typeName)
        {
            int hour = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            int minute = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            int second = int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
            string fraction = m.Groups[4].Value;
            if (hour == 24 && minute == 0 && second == 0 && fraction.Trim('0').Length == 0)
            {
                return TimeSpan.FromDays(1);
            }
            if (hour > 23 || minute > 59 || second > 59)
            {
                throw invalidLexical(text, typeName);
            }
            long ticks = fraction.Length == 0 ? 0 : long.Parse(fraction.PadRight(7, '0').Substring(0, 7), CultureInfo.InvariantCulture);
            return new TimeSpan(hour, minute, second).Add(TimeSpan.FromTicks(ticks));
        }

        protected static XPathException invalidLexical(string text, string typeName)
        {
            return new XPathException("Invalid " + typeName + " \"" + text + "\"", "FORG0001");
        }

        /// <summary>Reads a timezone suffix ("Z", "+hh:mm", "-hh:mm" or nothing) off the end of a lexical form.</summary>
        protected internal static string splitTimezone(string s, out int tz)
        {
            tz = MISSING_TIMEZONE;
            if (s.EndsWith("Z"))
            {
                tz = 0;
                return s.Substring(0, s.Length - 1);
            }
            if (s.Length > 6 && (s[s.Length - 6] == '+' || s[s.Length - 6] == '-') && s[s.Length - 3] == ':')
            {
                int h = int.Parse(s.Substring(s.Length - 5, 2), CultureInfo.InvariantCulture);
                int m = int.Parse(s.Substring(s.Length - 2, 2), CultureInfo.InvariantCulture);
                tz = (h * 60 + m) * (s[s.Length - 6] == '-' ? -1 : 1);
                return s.Substring(0, s.Length - 6);
            }
            return s;
        }

        public override bool Equals(object obj)
        {
            return obj is CalendarValue c && c.getPrimitiveType() == getPrimitiveType() && c.hasTimezone() == hasTimezone() && c.toUtc(0) == toUtc(0);
        }

        public override int GetHashCode()
        {
            return toUtc(0).GetHashCode();
        }
    }
}
