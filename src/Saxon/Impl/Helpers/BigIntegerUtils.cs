/*
 * Provides static helpers that adapt System.Numerics.BigInteger for callers that expect Java-style
 * behaviour. Parse failures become NumberFormatException. Out-of-range narrowing throws
 * ArithmeticException instead of an overflow. Division returns the quotient and remainder as a
 * two-element array. Byte ranges can be read as signed or unsigned, in either byte order.
 */
using System;
using System.Numerics;
using Saxon.Ejava.lang;

using Saxon.Ejava.util;

namespace Saxon.Impl.Helpers
{
    public class BigIntegerUtils
    {

        /**
         * The BigInteger constant ZERO.
         */
        public static readonly BigInteger ZERO = ValueOf(0L);

        public static BigInteger ValueOf(long val)
        {
            return (BigInteger)val;
        }

        public static BigInteger ValueOf(String s)
        {
            try
            {
                return BigInteger.Parse(s);
            }
            catch (FormatException)
            {
                // Only FormatException is converted here, and the message includes the rejected
                // text. Other exceptions from Parse pass through unchanged.
                throw new NumberFormatException("Invalid integer " + s);
            }
        }

        public static BigInteger[] DivideAndRemainder(BigInteger numerator, BigInteger denominator)
        {
            BigInteger quotient, remainder;
            // DivRem truncates toward zero, and the remainder takes the numerator's sign. For
            // example, -7 and 2 give quotient -3 and remainder -1, stored at index 0 and index 1.
            quotient = BigInteger.DivRem(numerator, denominator, out remainder);
            return new BigInteger[] { quotient, remainder };
        }

        public static BigInteger Remainder(BigInteger numerator, BigInteger denominator)
        {
            return numerator % denominator;
        }

        public static BigInteger Mod(BigInteger numerator, BigInteger denominator)
        {
            // This is the same operation as Remainder, so the result follows the numerator's sign.
            // For example, -7 and 3 give -1.
            return numerator % denominator;
        }

        public static int Signum(BigInteger value)
        {
            return value.Sign;
        }

        public static long LongValueExact(BigInteger value)
        {
            // The range is checked before the cast, because the explicit conversion would
            // otherwise raise OverflowException rather than the ArithmeticException callers
            // receive here.
            if (value <= long.MaxValue && value >= long.MinValue)
            {
                return (long)value;
            }
            else
            {
                throw new ArithmeticException("BigInteger outwith range of Int64");
            }
        }

        public static long IntValueExact(BigInteger value)
        {
            if (value <= int.MaxValue && value >= int.MinValue)
            {
                return (int)value;
            }
            else
            {
                throw new ArithmeticException("BigInteger outwith range of Int32");
            }
        }

        public static BigInteger FromBytes(byte[] bytes, int offset, int len, bool unsigned, bool bigEndian)
        {
            // Copies the len bytes that start at offset into a new array, so the constructor reads
            // only that slice. The unsigned and bigEndian flags are passed straight to the
            // BigInteger constructor.
            byte[] temp = new byte[len];
            Array.Copy(bytes, offset, temp, 0, len);
            return new BigInteger(temp, unsigned, bigEndian);
        }

    }
}
