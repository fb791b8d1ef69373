// Plain stand-in for the core engine's DurationValue: only the members that src/ uses.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An xs:duration value: months and ticks of 100 nanoseconds, both of the sign of the duration.</summary>
    public class DurationValue : AtomicValue
    {
        private static readonly Regex LEXICAL = new Regex(
            "^(-)?P(?:([0-9]+)Y)?(?:([0-9]+)M)?(?:([0-9]+)D)?(?:T(?:([0-9]+)H)?(?:([0-9]+)M)?(?:([0-9]+)(?:\\.([0-9]+))?S)?)?\\z");

        // The instants at which XML Schema compares durations that have both months and days
        private static readonly DateTime[] REFERENCE =
            { new DateTime(1696, 9, 1), new DateTime(1697, 2, 1), new DateTime(1903, 3, 1), new DateTime(1903, 7, 1) };

        protected readonly int months;
        protected readonly long ticks;

        protected DurationValue(int months, long ticks)
        {
            this.months = months;
            this.ticks = ticks;
        }

        /// <summary>
        /// Parses the lexical form -PnYnMnDTnHnMn.nS (FORG0001 if invalid); without allowYM it may hold no
        /// years or months and gives a DayTimeDurationValue, without allowDT no days, hours, minutes or seconds.
        /// Seconds are kept to seven decimal places.
        /// </summary>
        public static DurationValue makeDuration(UnicodeString s, bool allowYM, bool allowDT)
        {
            string text = Whitespace.trim(s.ToString());
            Match m = LEXICAL.Match(text);
            bool ym = m.Groups[2].Success || m.Groups[3].Success;
            bool dt = m.Groups[4].Success || m.Groups[5].Success || m.Groups[6].Success || m.Groups[7].Success;
            if (!m.Success || (!ym && !dt) || (text.Contains('T') && !m.Groups[5].Success && !m.Groups[6].Success && !m.Groups[7].Success)
                || (ym && !allowYM) || (dt && !allowDT))
            {
                throw new XPathException("Invalid duration \"" + text + "\"", "FORG0001");
            }
            try
            {
                checked
                {
                    int months = (int)(part(m, 2) * 12 + part(m, 3));
                    string fraction = m.Groups[8].Value;
                    long ticks = part(m, 4) * TimeSpan.TicksPerDay + part(m, 5) * TimeSpan.TicksPerHour
                        + part(m, 6) * TimeSpan.TicksPerMinute + part(m, 7) * TimeSpan.TicksPerSecond
                        + (fraction.Length == 0 ? 0 : long.Parse(fraction.PadRight(7, '0').Substring(0, 7), CultureInfo.InvariantCulture));
                    if (m.Groups[1].Success)
                    {
                        months = -months;
                        ticks = -ticks;
                    }
                    return allowYM ? new DurationValue(months, ticks) : DayTimeDurationValue.fromTicks(ticks);
                }
            }
            catch (OverflowException)
            {
                throw new XPathException("Duration \"" + text + "\" is too large", "FODT0002");
            }
        }

        private static long part(Match m, int group)
        {
            return m.Groups[group].Success ? long.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture) : 0;
        }

        internal long getTicks()
        {
            return ticks;
        }

        public override BuiltInAtomicType getPrimitiveType() => BuiltInAtomicType.DURATION;

        /// <summary>
        /// Orders two durations as XML Schema does: -1, 0, +1, or SequenceTool.INDETERMINATE_ORDERING when
        /// adding them to the four reference instants gives different orders (P1M and P30D).
        /// </summary>
        public int compareTo(DurationValue other)
        {
            if (months == 0 && other.months == 0)
            {
                return ticks.CompareTo(other.ticks);
            }
            int result = 0;
            for (int i = 0; i < REFERENCE.Length; i++)
            {
                int c = after(REFERENCE[i]).CompareTo(other.after(REFERENCE[i]));
                if (i > 0 && c != result)
                {
                    return SequenceTool.INDETERMINATE_ORDERING;
                }
                result = c;
            }
            return result;
        }

        /// <summary>The ticks of the instant this duration after start; whole 400-year cycles of months (4800) are added as ticks,
        /// so that large durations stay within .NET dates.</summary>
        private long after(DateTime start)
        {
            return start.AddMonths(months % 4800).Ticks + months / 4800 * CalendarValue.CYCLE_TICKS + ticks;
        }

        /// <summary>The canonical form, e.g. "-P1Y2M3DT4H5M6.5S", "PT0S" ("P0M" for a yearMonthDuration).</summary>
        public override string getStringValue()
        {
            if (months == 0 && ticks == 0)
            {
                return getItemType().getBuiltInBaseType() == BuiltInAtomicType.YEAR_MONTH_DURATION ? "P0M" : "PT0S";
            }
            long m = Math.Abs((long)months);
            long t = Math.Abs(ticks);
            long days = t / TimeSpan.TicksPerDay;
            t %= TimeSpan.TicksPerDay;
            long hours = t / TimeSpan.TicksPerHour;
            t %= TimeSpan.TicksPerHour;
            long minutes = t / TimeSpan.TicksPerMinute;
            t %= TimeSpan.TicksPerMinute;
            long seconds = t / TimeSpan.TicksPerSecond;
            long fraction = t % TimeSpan.TicksPerSecond;
            StringBuilder sb = new StringBuilder(months < 0 || ticks < 0 ? "-P" : "P");
            if (m / 12 > 0)
            {
                sb.Append(m / 12).Append('Y');
            }
            if (m % 12 > 0)
            {
                sb.Append(m % 12).Append('M');
            }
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
            return obj is DurationValue d && d.months == months && d.ticks == ticks;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(months, ticks);
        }
    }
}
