/*
 * Formats a BigDecimal according to one sub-picture of a format-number picture, using the size
 * limits and scaling factor held by the base class. When an exponent is required, the value is
 * first scaled into a mantissa. It is then rounded to the maximum fraction digits and written out.
 * The fraction is padded to its minimum length and trailing zeros are trimmed back toward it. The
 * whole part is padded or its lone zero removed. Finally, the exponent is appended.
 */
using Singulink.Numerics;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.lang;

namespace Saxon.Impl.Overrides
{
    public class FormatNumberSubPicture: FormatNumber.SubPicture
    {
        public FormatNumberSubPicture(int[] pic, DecimalSymbols dfs) : base(pic, dfs)
        {}

        protected override void formatDecimal(BigDecimal dval, StringBuilder fsb)
        {
            int exponent = 0;
            // The exponent is computed only when the picture has an exponent part, and stays 0
            // otherwise.
            if (minExponentSize != 0)
            {
                if (dval.IsZero)
                {
                    exponent = 0;
                }
                else if (dval.DecimalPlaces > 0)
                {
                    // .NET only
                    exponent = dval.Precision - dval.DecimalPlaces - scalingFactor;
                    // scalingFactor: -1 => 0.001x10^3; 0 => 0.01x10^2; 1 => 0.1x10^1  
                }
                else
                {
                    // Integer
                    exponent = dval.ToString().Length - scalingFactor;
                }
                // Divides by ten to the exponent so the mantissa keeps scalingFactor whole digits.
                // For example, 12.5 with scalingFactor 1 has precision 3 and 1 decimal place,
                // giving exponent 1 and mantissa 1.25. The integer 125 gives exponent 3 - 1 = 2
                // and mantissa 1.25.
                dval *= BigDecimal.Pow10(-exponent);
            }
            // Rounding happens only when there are more decimal places than the picture allows.
            if (dval.DecimalPlaces > maxFractionPartSize)
            {
                dval = BigDecimal.Round(dval, maxFractionPartSize);

            }
            BigDecimalValue.decimalToString(dval, fsb);
            // Pads the fraction up to the minimum digits, first adding a decimal point when the
            // value has no decimal places.
            if (dval.DecimalPlaces < minFractionPartSize)
            {
                if (dval.DecimalPlaces == 0)
                {
                    fsb.append('.');
                }
                StringTool.appendRepeated(fsb, '0', minFractionPartSize - dval.DecimalPlaces);
            }
            //fractional: start from the right and empty all trailing zeros. 
            //We must do this also for required zeros, because the BigDecimalValue.decimalToString()
            //uses the precision of the input value, which is sometimes too precise,
            //for example when formatting 7.5 with pattern 00.00
            var decimalPointIndex = fsb.indexOf(".");
            int wholeSize;  //size of the whole part
            if (decimalPointIndex >= 0)
            {
                // Removes at most maxFractionPartSize - minFractionPartSize trailing zeros and
                // stops at the first nonzero digit. For example, with max 3 and min 1, "2.500"
                // becomes "2.5".
                for (int i = maxFractionPartSize - minFractionPartSize; i > 0; i--)
                {
                    if (fsb.charAt(fsb.length() - 1) != '0')
                    {
                        break;
                    }
                    fsb.setLength(fsb.length() - 1);
                }
                // The point's index equals the whole-part length, and it is unaffected by
                // trimming, which only shortens the end.
                wholeSize = decimalPointIndex;
                // If trimming has left a bare trailing point, a zero is added when fraction digits
                // are required. Otherwise the point is dropped.
                if (fsb.charAt(fsb.length() -1) == '.')
                {
                    if (minFractionPartSize > 0)
                    {
                        fsb.append('0');
                    } else
                    {
                        // a.floor.'.' should be a.floor for all a's
                        fsb.setLength(fsb.length() - 1);
                    }
                }
                
            }
            else
            {
                // Without a point, the whole string is the whole part, and the required fraction
                // zeros are appended after a new point.
                wholeSize = fsb.length();
                if (minFractionPartSize > 0)
                {
                    fsb.append('.');
                    for (int i = 0; i < minFractionPartSize; i++)
                    {
                        fsb.append('0');
                    }
                }
            }

            // With no minimum whole digits, a single leading "0" is removed, so "0.5" becomes
            // ".5". Otherwise short whole parts are left-padded, so "7.5" with minimum 3 becomes
            // "007.5".
            if (minWholePartSize == 0 && wholeSize == 1 && fsb.charAt(0) == '0')
            {
                fsb.deleteCharAt(0);
            }
            else if (minWholePartSize > wholeSize)
            {
                StringTool.prependRepeated(fsb, '0', minWholePartSize - wholeSize);
            }

            // Finally, add the exponent

            if (minExponentSize != 0)
            {
                fsb.append('e');
                // The sign is written before padding so that the zeros fall between it and the
                // digits. For example, exponent -3 with minExponentSize 2 gives "e-03".
                string exp = IntegerValue.fromDouble(exponent).getUnicodeStringValue().ToString();
                if (exp[0] == '-')
                {
                    fsb.append('-');
                    exp = exp.Substring(1);
                }
                int firstPartSize = exp.Length;
                if (firstPartSize < minExponentSize)
                {
                    for (int i = 0, len = minExponentSize - firstPartSize; i < len; i++)
                    {
                        fsb.append('0');
                    }
                }
                fsb.append(exp);
            }
        }
    }
}
