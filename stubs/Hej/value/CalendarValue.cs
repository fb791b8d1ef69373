// Plain stand-in for the core engine's CalendarValue: only the members that src/ uses.
using System;
using System.Globalization;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;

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
            return obj is CalendarValue c && c.GetType() == GetType() && c.toUtc(0) == toUtc(0);
        }

        public override int GetHashCode()
        {
            return toUtc(0).GetHashCode();
        }
    }
}
