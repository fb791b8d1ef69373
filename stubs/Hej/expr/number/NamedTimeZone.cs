// Plain stand-in for the core engine's NamedTimeZone class: only the members that src/ uses.
using System;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Hej.expr.number
{
    /// <summary>Stand-in for the lookup of named time zones (such as "Europe/London"), using the time
    /// zones known to .NET.</summary>
    public static class NamedTimeZone
    {
        private static TimeZoneInfo find(string zoneId)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(zoneId);
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
            catch (InvalidTimeZoneException)
            {
                return null;
            }
        }

        private static DateTimeOffset instant(DateTimeValue dateTime)
        {
            return DateTimeOffset.Parse(dateTime.getStringValue(), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The offset from UTC, in seconds, of civil time in the named zone at the given
        /// instant (the dateTime must have a timezone).</summary>
        public static int civilTimeOffsetInSeconds(DateTimeValue dateTime, string zoneId)
        {
            TimeZoneInfo zone = find(zoneId);
            if (zone == null)
            {
                throw new XPathException("Unknown timezone " + zoneId);
            }
            return (int)zone.GetUtcOffset(instant(dateTime)).TotalSeconds;
        }

        /// <summary>Whether daylight saving time is in force in the named zone at the given instant;
        /// empty when the zone is unknown.</summary>
        public static Saxon.Ejava.util.Optional<bool> inSummerTime(DateTimeValue dateTime, string zoneId)
        {
            TimeZoneInfo zone = find(zoneId);
            if (zone == null)
            {
                return Saxon.Ejava.util.Optional<bool>.empty();
            }
            return Saxon.Ejava.util.Optional<bool>.of(zone.IsDaylightSavingTime(instant(dateTime)));
        }
    }
}
