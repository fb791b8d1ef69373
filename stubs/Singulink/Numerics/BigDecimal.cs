// Plain stand-in for the decimal library's BigDecimal: only the members that src/ and its callers use.
using System;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace Singulink.Numerics
{
    /// <summary>
    /// An arbitrary-precision decimal: an unscaled BigInteger and a scale, the value being
    /// unscaled * 10^-scale. Values are kept normalized (no trailing zeros in the unscaled part, so
    /// 1.50 and 1.5 are the same value and the scale of a whole number may be negative), and zero
    /// has scale 0.
    /// </summary>
    public readonly struct BigDecimal : IComparable<BigDecimal>, IComparable, IEquatable<BigDecimal>
    {
        /// <summary>
        /// The number of decimal places the division operator keeps, at least, when a quotient does
        /// not terminate.
        /// </summary>
        private const int DivisionDecimals = 50;

        private readonly BigInteger unscaled;
        private readonly int scale;

        private BigDecimal(BigInteger unscaled, int scale)
        {
            if (unscaled.IsZero)
            {
                scale = 0;
            }
            else
            {
                while (unscaled % 10 == 0)
                {
                    unscaled /= 10;
                    scale--;
                }
            }
            this.unscaled = unscaled;
            this.scale = scale;
        }

        /// <summary>-1, 0 or 1 as the value is negative, zero or positive.</summary>
        public int Sign => unscaled.Sign;

        public bool IsZero => unscaled.IsZero;

        /// <summary>True when the value has no fractional part.</summary>
        public bool IsInteger => scale <= 0;

        /// <summary>The number of digits after the decimal point (0 for a whole number).</summary>
        public int DecimalPlaces => Math.Max(0, scale);

        /// <summary>The number of significant digits (1 for zero).</summary>
        public int Precision => BigInteger.Abs(unscaled).ToString(CultureInfo.InvariantCulture).Length;

        // ---------------------------------------------------------------- construction

        /// <summary>10 raised to the given (possibly negative) power.</summary>
        public static BigDecimal Pow10(int exponent)
        {
            return new BigDecimal(BigInteger.One, -exponent);
        }

        /// <summary>
        /// The shortest decimal that converts back to the same double, e.g. 0.1 for 0.1d. NaN and
        /// infinities throw ArgumentOutOfRangeException.
        /// </summary>
        public static BigDecimal FromDouble(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), "NaN and infinity have no decimal value");
            }
            return Parse(value.ToString("R", CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static implicit operator BigDecimal(int value) => new BigDecimal(value, 0);

        public static implicit operator BigDecimal(long value) => new BigDecimal(value, 0);

        public static implicit operator BigDecimal(BigInteger value) => new BigDecimal(value, 0);

        public static implicit operator BigDecimal(decimal value)
        {
            int[] bits = decimal.GetBits(value);
            BigInteger magnitude = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            int decimalScale = (bits[3] >> 16) & 0xFF;
            return new BigDecimal(bits[3] < 0 ? -magnitude : magnitude, decimalScale);
        }

        public static explicit operator BigDecimal(double value) => FromDouble(value);

        // ---------------------------------------------------------------- conversion out

        /// <summary>The nearest double.</summary>
        public static explicit operator double(BigDecimal value)
        {
            return double.Parse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>The nearest decimal (rounding extra digits); throws OverflowException when too large.</summary>
        public static explicit operator decimal(BigDecimal value)
        {
            return decimal.Parse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>The whole-number part (truncated toward zero).</summary>
        public static explicit operator BigInteger(BigDecimal value)
        {
            if (value.scale <= 0)
            {
                return value.unscaled * BigInteger.Pow(10, -value.scale);
            }
            return BigInteger.Divide(value.unscaled, BigInteger.Pow(10, value.scale));
        }

        /// <summary>The whole-number part; throws OverflowException when out of range.</summary>
        public static explicit operator long(BigDecimal value) => (long)(BigInteger)value;

        /// <summary>The whole-number part; throws OverflowException when out of range.</summary>
        public static explicit operator int(BigDecimal value) => (int)(BigInteger)value;

        // ---------------------------------------------------------------- arithmetic

        /// <summary>The unscaled values of a and b brought to the same (larger) scale.</summary>
        private static void Align(BigDecimal a, BigDecimal b, out BigInteger ua, out BigInteger ub, out int common)
        {
            common = Math.Max(a.scale, b.scale);
            ua = a.unscaled * BigInteger.Pow(10, common - a.scale);
            ub = b.unscaled * BigInteger.Pow(10, common - b.scale);
        }

        public static BigDecimal operator +(BigDecimal a, BigDecimal b)
        {
            Align(a, b, out BigInteger ua, out BigInteger ub, out int common);
            return new BigDecimal(ua + ub, common);
        }

        public static BigDecimal operator -(BigDecimal a, BigDecimal b)
        {
            Align(a, b, out BigInteger ua, out BigInteger ub, out int common);
            return new BigDecimal(ua - ub, common);
        }

        public static BigDecimal operator -(BigDecimal a) => new BigDecimal(-a.unscaled, a.scale);

        public static BigDecimal operator *(BigDecimal a, BigDecimal b)
        {
            return new BigDecimal(a.unscaled * b.unscaled, a.scale + b.scale);
        }

        /// <summary>
        /// The quotient: exact when it terminates within the limit, otherwise rounded half-to-even,
        /// keeping at least 50 significant digits. A zero divisor throws DivideByZeroException.
        /// </summary>
        public static BigDecimal operator /(BigDecimal a, BigDecimal b)
        {
            if (b.IsZero)
            {
                throw new DivideByZeroException();
            }
            // The decimal exponent of the quotient's leading digit, to within one.
            int magnitude = (a.Precision - a.scale) - (b.Precision - b.scale);
            int decimals = Math.Max(DivisionDecimals, DivisionDecimals - magnitude);
            return Divide(a, b, decimals, RoundingMode.MidpointToEven);
        }

        /// <summary>
        /// The remainder of truncating division: a - b * trunc(a / b), exact, with the sign of a.
        /// </summary>
        public static BigDecimal operator %(BigDecimal a, BigDecimal b)
        {
            if (b.IsZero)
            {
                throw new DivideByZeroException();
            }
            Align(a, b, out BigInteger ua, out BigInteger ub, out int common);
            return new BigDecimal(BigInteger.Remainder(ua, ub), common);
        }

        /// <summary>
        /// Divides to at most maxExtendedDecimals decimal places: the exact quotient when it has no
        /// more places than that, otherwise the quotient rounded to that many places with the given
        /// mode (e.g. 2 / 3 to 18 places toward zero is 0.666666666666666666).
        /// </summary>
        public static BigDecimal Divide(BigDecimal dividend, BigDecimal divisor, int maxExtendedDecimals,
                                        RoundingMode mode = RoundingMode.MidpointToEven)
        {
            if (divisor.IsZero)
            {
                throw new DivideByZeroException();
            }
            // q * 10^n = ua * 10^(n + sb - sa) / ub, where n is the number of places wanted.
            int k = maxExtendedDecimals + divisor.scale - dividend.scale;
            BigInteger num = dividend.unscaled;
            BigInteger den = divisor.unscaled;
            if (k >= 0)
            {
                num *= BigInteger.Pow(10, k);
            }
            else
            {
                den *= BigInteger.Pow(10, -k);
            }
            return new BigDecimal(RoundQuotient(num, den, mode), maxExtendedDecimals);
        }

        /// <summary>num / den as a whole number, rounded with the given mode.</summary>
        private static BigInteger RoundQuotient(BigInteger num, BigInteger den, RoundingMode mode)
        {
            BigInteger q = BigInteger.DivRem(num, den, out BigInteger r);
            if (r.IsZero)
            {
                return q;
            }
            int sign = num.Sign * den.Sign;
            // The comparison of the dropped part with one half: 2|r| against |den|.
            int half = (BigInteger.Abs(r) * 2).CompareTo(BigInteger.Abs(den));
            bool awayFromZero;
            switch (mode)
            {
                case RoundingMode.ToZero:
                    awayFromZero = false;
                    break;
                case RoundingMode.AwayFromZero:
                    awayFromZero = true;
                    break;
                case RoundingMode.ToPositiveInfinity:
                    awayFromZero = sign > 0;
                    break;
                case RoundingMode.ToNegativeInfinity:
                    awayFromZero = sign < 0;
                    break;
                default:
                    if (half != 0)
                    {
                        awayFromZero = half > 0;
                    }
                    else
                    {
                        switch (mode)
                        {
                            case RoundingMode.MidpointAwayFromZero:
                                awayFromZero = true;
                                break;
                            case RoundingMode.MidpointToZero:
                                awayFromZero = false;
                                break;
                            case RoundingMode.MidpointToPositiveInfinity:
                                awayFromZero = sign > 0;
                                break;
                            case RoundingMode.MidpointToNegativeInfinity:
                                awayFromZero = sign < 0;
                                break;
                            default:
                                awayFromZero = !q.IsEven;
                                break;
                        }
                    }
                    break;
            }
            // q was truncated toward zero, so going away from zero adds one unit in the sign's direction.
            return awayFromZero ? q + sign : q;
        }

        // ---------------------------------------------------------------- rounding

        /// <summary>Rounds to the given number of decimal places, halves going to the even digit.</summary>
        public static BigDecimal Round(BigDecimal value, int decimals)
        {
            return Round(value, decimals, RoundingMode.MidpointToEven);
        }

        /// <summary>
        /// Rounds to the given number of decimal places (a negative number rounds to tens, hundreds,
        /// ...) with the given mode.
        /// </summary>
        public static BigDecimal Round(BigDecimal value, int decimals, RoundingMode mode)
        {
            if (value.scale <= decimals)
            {
                return value;
            }
            BigInteger divisor = BigInteger.Pow(10, value.scale - decimals);
            return new BigDecimal(RoundQuotient(value.unscaled, divisor, mode), decimals);
        }

        /// <summary>The greatest whole number not above the value.</summary>
        public static BigDecimal Floor(BigDecimal value) => Round(value, 0, RoundingMode.ToNegativeInfinity);

        /// <summary>The least whole number not below the value.</summary>
        public static BigDecimal Ceiling(BigDecimal value) => Round(value, 0, RoundingMode.ToPositiveInfinity);

        /// <summary>The whole-number part, dropping the fraction.</summary>
        public static BigDecimal Truncate(BigDecimal value) => Round(value, 0, RoundingMode.ToZero);

        // ---------------------------------------------------------------- comparison

        public int CompareTo(BigDecimal other)
        {
            if (Sign != other.Sign)
            {
                return Sign.CompareTo(other.Sign);
            }
            Align(this, other, out BigInteger ua, out BigInteger ub, out _);
            return ua.CompareTo(ub);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            if (obj is BigDecimal other)
            {
                return CompareTo(other);
            }
            throw new ArgumentException("Object is not a BigDecimal", nameof(obj));
        }

        public bool Equals(BigDecimal other)
        {
            // Both are normalized, so equal values have equal parts.
            return scale == other.scale && unscaled.Equals(other.unscaled);
        }

        public override bool Equals(object obj) => obj is BigDecimal other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(unscaled, scale);

        public static bool operator ==(BigDecimal a, BigDecimal b) => a.Equals(b);

        public static bool operator !=(BigDecimal a, BigDecimal b) => !a.Equals(b);

        public static bool operator <(BigDecimal a, BigDecimal b) => a.CompareTo(b) < 0;

        public static bool operator >(BigDecimal a, BigDecimal b) => a.CompareTo(b) > 0;

        public static bool operator <=(BigDecimal a, BigDecimal b) => a.CompareTo(b) <= 0;

        public static bool operator >=(BigDecimal a, BigDecimal b) => a.CompareTo(b) >= 0;

        // ---------------------------------------------------------------- text

        /// <summary>
        /// The value in plain notation, with no exponent and no trailing zeros after the point:
        /// "-12.5", "1000", "0.001", "0".
        /// </summary>
        public override string ToString()
        {
            string digits = BigInteger.Abs(unscaled).ToString(CultureInfo.InvariantCulture);
            StringBuilder sb = new StringBuilder();
            if (unscaled.Sign < 0)
            {
                sb.Append('-');
            }
            if (scale <= 0)
            {
                sb.Append(digits);
                if (!unscaled.IsZero)
                {
                    sb.Append('0', -scale);
                }
            }
            else if (digits.Length > scale)
            {
                sb.Append(digits, 0, digits.Length - scale).Append('.').Append(digits, digits.Length - scale, scale);
            }
            else
            {
                sb.Append("0.").Append('0', scale - digits.Length).Append(digits);
            }
            return sb.ToString();
        }

        /// <summary>Reads a decimal such as "-12.5" or "1.5E3" (invariant culture).</summary>
        public static BigDecimal Parse(string s)
        {
            return Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static BigDecimal Parse(string s, NumberStyles style, IFormatProvider provider)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            return Parse(s.AsSpan(), style, provider);
        }

        /// <summary>
        /// Reads a decimal, allowing what the style permits: surrounding white space, a leading
        /// sign, a decimal point, group separators and an exponent. Throws FormatException otherwise.
        /// </summary>
        public static BigDecimal Parse(ReadOnlySpan<char> s, NumberStyles style, IFormatProvider provider)
        {
            if (!TryParse(s, style, provider, out BigDecimal result))
            {
                throw new FormatException("Invalid decimal number: '" + s.ToString() + "'");
            }
            return result;
        }

        public static bool TryParse(ReadOnlySpan<char> s, NumberStyles style, IFormatProvider provider, out BigDecimal result)
        {
            result = default;
            NumberFormatInfo nfi = NumberFormatInfo.GetInstance(provider);
            if ((style & NumberStyles.AllowLeadingWhite) != 0)
            {
                s = s.TrimStart();
            }
            if ((style & NumberStyles.AllowTrailingWhite) != 0)
            {
                s = s.TrimEnd();
            }
            bool negative = false;
            if ((style & NumberStyles.AllowLeadingSign) != 0)
            {
                if (s.StartsWith(nfi.NegativeSign.AsSpan()))
                {
                    negative = true;
                    s = s.Slice(nfi.NegativeSign.Length);
                }
                else if (s.StartsWith(nfi.PositiveSign.AsSpan()))
                {
                    s = s.Slice(nfi.PositiveSign.Length);
                }
            }
            string point = nfi.NumberDecimalSeparator;
            string group = nfi.NumberGroupSeparator;
            StringBuilder digits = new StringBuilder();
            int fractionDigits = 0;
            bool seenPoint = false;
            bool anyDigit = false;
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c >= '0' && c <= '9')
                {
                    digits.Append(c);
                    anyDigit = true;
                    if (seenPoint)
                    {
                        fractionDigits++;
                    }
                    i++;
                }
                else if (!seenPoint && (style & NumberStyles.AllowDecimalPoint) != 0 && s.Slice(i).StartsWith(point.AsSpan()))
                {
                    seenPoint = true;
                    i += point.Length;
                }
                else if (!seenPoint && anyDigit && (style & NumberStyles.AllowThousands) != 0 && group.Length > 0
                         && s.Slice(i).StartsWith(group.AsSpan()))
                {
                    i += group.Length;
                }
                else
                {
                    break;
                }
            }
            if (!anyDigit)
            {
                return false;
            }
            long exponent = 0;
            if (i < s.Length)
            {
                if ((style & NumberStyles.AllowExponent) == 0 || (s[i] != 'e' && s[i] != 'E'))
                {
                    return false;
                }
                i++;
                bool negativeExponent = false;
                if (i < s.Length && (s[i] == '-' || s[i] == '+'))
                {
                    negativeExponent = s[i] == '-';
                    i++;
                }
                if (i >= s.Length)
                {
                    return false;
                }
                while (i < s.Length)
                {
                    char c = s[i];
                    if (c < '0' || c > '9')
                    {
                        return false;
                    }
                    exponent = exponent * 10 + (c - '0');
                    if (exponent > int.MaxValue)
                    {
                        return false;
                    }
                    i++;
                }
                if (negativeExponent)
                {
                    exponent = -exponent;
                }
            }
            BigInteger value = BigInteger.Parse(digits.ToString(), NumberStyles.None, CultureInfo.InvariantCulture);
            long newScale = fractionDigits - exponent;
            if (newScale > int.MaxValue || newScale < int.MinValue)
            {
                return false;
            }
            result = new BigDecimal(negative ? -value : value, (int)newScale);
            return true;
        }
    }
}
