/*
 * Converts long, double and string values to Singulink BigDecimal, and provides truncating
 * division, a remainder built on that division, and rounding where midpoints go up. All members
 * are static and keep no state.
 */
using System;
using Singulink.Numerics;

namespace Saxon.Impl.Helpers
{
    public class BigDecimalUtils
    {
        public static BigDecimal ValueOf(long val)
        {
            return (BigDecimal)val;
        }

        /// <summary>
        /// Returns a BigDecimal representing the nearest decimal equivalent of the supplied double value
        /// </summary>
        public static BigDecimal ValueOf(double val)
        {
            return BigDecimal.FromDouble(val);
        }

        public static BigDecimal ValueOf(String s)
        {
            return BigDecimal.Parse(s);
        }

        public static BigDecimal StripTrailingZeros(BigDecimal val)
        {
            return val;
        }

        public static BigDecimal Remainder(BigDecimal a, BigDecimal b)
        {
            // The remainder takes the sign of a because Idiv truncates toward zero. For example,
            // -7 and 2 give -7 - (-3 * 2) = -1.
            return a - Idiv(a, b) * b;
        }

        public static BigDecimal Idiv(BigDecimal a, BigDecimal b)
        {
            BigDecimal d = a / b;
            // Truncates toward zero: a negative quotient is rounded up and any other is rounded
            // down. So 7/2 gives 3 and -7/2 gives -3.
            if (d.Sign < 0)
            {
                return BigDecimal.Ceiling(d);
            } else
            {
                return BigDecimal.Floor(d);
            }
        }

        public static BigDecimal Round(BigDecimal a, int scale)
        {
            // Zero is returned without rounding. Otherwise midpoints move toward positive infinity
            // at the given scale, so 2.5 at scale 0 gives 3 and -2.5 gives -2.
            return a.Sign == 0 ? a : BigDecimal.Round(a, scale, RoundingMode.MidpointToPositiveInfinity);
        }

    }

    
}
