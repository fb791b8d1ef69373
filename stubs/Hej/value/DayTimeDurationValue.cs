// Plain stand-in for the core engine's DayTimeDurationValue: only the members that src/ uses.
using System;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:dayTimeDuration value, held in ticks of 100 nanoseconds.</summary>
    public sealed class DayTimeDurationValue : DurationValue
    {
        private DayTimeDurationValue(long ticks) : base(0, ticks)
        {
        }

        public static DayTimeDurationValue fromMilliseconds(long milliseconds)
        {
            return new DayTimeDurationValue(milliseconds * TimeSpan.TicksPerMillisecond);
        }

        internal static DayTimeDurationValue fromTicks(long ticks)
        {
            return new DayTimeDurationValue(ticks);
        }

        public double getLengthInSeconds()
        {
            return (double)ticks / TimeSpan.TicksPerSecond;
        }

        public override AtomicType getItemType()
        {
            return typeLabel ?? BuiltInAtomicType.DAY_TIME_DURATION;
        }
    }
}
