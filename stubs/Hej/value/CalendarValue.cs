// Plain stand-in for the core engine's CalendarValue: only the members that src/ uses.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.value
{
    /// <summary>A date/time value (xs:dateTime, xs:date ...) with an optional timezone, held in minutes.</summary>
    public abstract class CalendarValue : AtomicValue
    {
        /// <summary>The timezone value that means "no timezone".</summary>
        public const int MISSING_TIMEZONE = int.MinValue;

        /// <summary>Local date and time (the timezone is not applied).</summary>
        protected DateTime local;
        protected int tzMinutes = MISSING_TIMEZONE;

        public bool hasTimezone()
        {
            return tzMinutes != MISSING_TIMEZONE;
        }

        /// <summary>The instant in UTC, taking a missing timezone as the implicit one.</summary>
        protected DateTime toUtc(int implicitTimezone)
        {
            int tz = hasTimezone() ? tzMinutes : (implicitTimezone == MISSING_TIMEZONE ? 0 : implicitTimezone);
            return DateTime.SpecifyKind(local.AddMinutes(-tz), DateTimeKind.Utc);
        }

        public override AtomicMatchKey getXPathMatchKey(StringCollator collator, int implicitTimezone)
        {
            return new ValueKey(getPrimitiveType().getFingerprint(), toUtc(implicitTimezone).Ticks);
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
            DateTime instant = other.toUtc(0);
            if (local.AddHours(14) < instant)
            {
                return -1;
            }
            if (local.AddHours(-14) > instant)
            {
                return 1;
            }
            return SequenceTool.INDETERMINATE_ORDERING;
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
            return obj is CalendarValue c && c.getPrimitiveType() == getPrimitiveType() && c.toUtc(0) == toUtc(0);
        }

        public override int GetHashCode()
        {
            return toUtc(0).GetHashCode();
        }
    }
}
