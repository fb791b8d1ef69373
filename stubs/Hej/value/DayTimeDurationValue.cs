// Plain stand-in for the core engine's DayTimeDurationValue: only the members that src/ uses.
using System;
using System.Globalization;
using System.Text;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:dayTimeDuration value, held in ticks of 100 nanoseconds.</summary>
    public sealed class DayTimeDurationValue : AtomicValue
    {
        private readonly long ticks;

        private DayTimeDurationValue(long ticks)
        {
            this.ticks = ticks;
        }

        public static DayTimeDurationValue fromMilliseconds(long milliseconds)
        {
            return new DayTimeDurationValue(milliseconds * TimeSpan.TicksPerMillisecond);
        }

        internal static DayTimeDurationValue fromTicks(long ticks)
        {
            return new DayTimeDurationValue(ticks);
        }

        internal long getTicks()
        {
            return ticks;
        }

        public double getLengthInSeconds()
        {
            return (double)ticks / TimeSpan.TicksPerSecond;
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DURATION;

        public override AtomicType getItemType()
        {
            return typeLabel ?? BuiltInAtomicType.DAY_TIME_DURATION;
        }

        /// <summary>The canonical form, e.g. "-P1DT2H3M4.5S", "PT0S".</summary>
        public override string getStringValue()
        {
            if (ticks == 0)
            {
                return "PT0S";
            }
            long t = Math.Abs(ticks);
            long days = t / TimeSpan.TicksPerDay;
            t %= TimeSpan.TicksPerDay;
            long hours = t / TimeSpan.TicksPerHour;
            t %= TimeSpan.TicksPerHour;
            long minutes = t / TimeSpan.TicksPerMinute;
            t %= TimeSpan.TicksPerMinute;
            long seconds = t / TimeSpan.TicksPerSecond;
            long fraction = t % TimeSpan.TicksPerSecond;
            StringBuilder sb = new StringBuilder(ticks < 0 ? "-P" : "P");
            if (days > 0)
            {
                sb.Append(days).Append('D');
            }
            if (hours > 0 || minutes > 0 || seconds > 0 || fraction > 0)
            {
                sb.Append('T');
                if (hours > 0)
                {
                    sb.Append(hours).Append('H');
                }
                if (minutes > 0)
                {
                    sb.Append(minutes).Append('M');
                }
                if (seconds > 0 || fraction > 0)
                {
                    sb.Append(seconds);
                    if (fraction > 0)
                    {
                        sb.Append('.').Append(fraction.ToString("0000000", CultureInfo.InvariantCulture).TrimEnd('0'));
                    }
                    sb.Append('S');
                }
            }
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is DayTimeDurationValue d && d.ticks == ticks;
        }

        public override int GetHashCode()
        {
            return ticks.GetHashCode();
        }
    }
}
