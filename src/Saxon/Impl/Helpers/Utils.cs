/*
 * Numeric helpers that give Java-like results in .NET: unsigned right shifts, lower-case hex
 * formatting, integer parsing that raises NumberFormatException, decimal rounding of doubles and
 * floats, and reading doubles or floats from raw bytes in a chosen byte order.
 */
using System;
using Saxon.Ejava.lang;

namespace Saxon.Impl.Helpers
{
    public class Utils
    {
        public static int unsignedRightShift(int i, int shift)
        {
            unchecked
            {
                // Casting to uint shifts zeros in at the top: -1 shifted by 28 gives 15, not -1.
                return (int)((uint)i >> shift);
            }
        }
        public static long unsignedRightShift(long i, int shift)
        {
            unchecked
            {
                return (long)((ulong)i >> shift);
            }
        }

        /// <summary>
        /// Negative values print as two's complement, so -1 gives "ffffffff".
        /// </summary>
        public static string intToHexString(int i) => i.ToString("x");
        public static string longToHexString(long i) => i.ToString("x");
        
        // Go through the system radix number parsers, and chuck our own exception
        // from the parsing

        public static int ParseInt(string input) {
            // 0x is not interpreted as hex in JDK
            if (input.StartsWith("0x"))
            {
                throw new NumberFormatException("Leading 0x not allowed in number");
            }
            // TryParse failure, including overflow, becomes NumberFormatException.
            if(int.TryParse(input, out var result)){
                return result;
            }
            throw new NumberFormatException("Invalid integer '" + input + "'");
        }
        
        /// <summary>
        /// Only radixes 2, 8, 10 and 16 are accepted; any other throws NotSupportedException.
        /// </summary>
        public static int ParseInt(string input, int radix)
        {
            // 0x is not interpreted as hex in JDK
            if (input.StartsWith("0x")) {
                throw new NumberFormatException("Leading 0x not allowed in number");
            }

            switch (radix) {
                case 2:        // Intentionally drop through 
                case 8: 
                case 10:
                case 16: {
                    try {
                        // For radixes other than 10, Convert.ToInt32 reads the digits as a 32-bit
                        // two's complement pattern, so "ffffffff" in radix 16 gives -1.
                        return Convert.ToInt32(input, radix);
                    } catch (Exception err) when(
                        err is FormatException || err is ArgumentException || err is OverflowException) {
                        throw new NumberFormatException(err.Message);
                    }
                }
                default: throw new NotSupportedException("Unsupported number radix "+radix);
            }
        }

        // For atomic value to double / float conversions

        public static double roundDouble(double value, int scale)
        {
            // NaN, infinities and both zeros come back unchanged.
            if (double.IsNaN(value) || double.IsInfinity(value) || value == 0.0)
            {
                return value;
            }
            // Test for a large integer making sure that we don't lose precision
            if (scale == 0 && value < 9223372036854775807.0)
            {
                if (value > 0.0)
                {
                    // Positive halves round away from zero: 2.5 gives 3.
                    return System.Math.Round(value, MidpointRounding.AwayFromZero);
                }
                // Values from -0.5 up to zero round to negative zero.
                if (value >= -0.5)
                {
                    // Handles negative zero
                    return -0.0;
                }
                else if (value > -1.0E8)
                {
                    // Shifting by 100000001 makes the value positive, so halves round up: -2.5
                    // becomes 99999998.5, rounds to 99999999, and gives -2.
                    return System.Math.Round(value + 1.00000001E8, MidpointRounding.AwayFromZero) - 1.00000001E8;
                }
            }
            // Values not handled above keep one extra digit and round on it: 1.25 with scale 1
            // gives factor 100, temp 125, last digit 5, so temp becomes 130 and the result is 1.3.
            double factor = System.Math.Pow(10.0, scale + 1);
            double temp = System.Math.Abs(value * factor);
            if (double.IsInfinity(temp))
            {
                // When scaling overflows to infinity, the value is passed to
                // BigDecimalUtils.ValueOf instead.
                return (double)BigDecimalUtils.ValueOf(value);
            }
            double fraction = temp % 10;
            if (fraction >= 5.0)
            {
                temp += 10.0 - fraction;
            }
            else if (fraction < 5.0)
            {
                temp -= fraction;
            }
            temp /= factor;
            if (value < 0)
            {
                temp = -temp;
            }
            return temp;
        }

        public static float roundFloat(float value, int scale)
        {
            return (float) roundDouble(value, scale);
        }

        public static double bytesToDouble(byte[] bytes, int start, bool bigendian){
            // If the requested byte order differs from the machine's, the bytes are copied and
            // reversed before conversion; otherwise they are read where they are.
            if (bigendian == BitConverter.IsLittleEndian) {
                byte[] copy = new byte[8];
                Array.Copy(bytes, start, copy, 0, 8);
                Array.Reverse(copy);
                return BitConverter.ToDouble(copy);
            } else
            {
                return BitConverter.ToDouble(bytes, start);
            }
        }

        public static float bytesToFloat(byte[] bytes, int start, bool bigendian) {
            if (bigendian == BitConverter.IsLittleEndian) {
                byte[] copy = new byte[4];
                Array.Copy(bytes, start, copy, 0, 4);
                Array.Reverse(copy);
                return BitConverter.ToSingle(copy);
            } else {
                return BitConverter.ToSingle(bytes, start);
            }
        }

    }
}
