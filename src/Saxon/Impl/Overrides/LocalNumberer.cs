/*
 * Supplies month and day names from a .NET culture chosen by language, falling back to en-US when
 * the culture is unknown. It inherits all other numbering behaviour from Numberer_en.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr.number;

namespace Saxon.Impl.Overrides
{
    public class LocalNumberer : Numberer_en
    {
        private readonly System.Globalization.CultureInfo culture;

        public LocalNumberer(String language, String country)
        {
            try
            {
                culture = System.Globalization.CultureInfo.GetCultureInfo(language);
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                // Any name that GetCultureInfo rejects falls back to en-US names instead of
                // failing.
                culture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            }
        }

        public override string monthName(int month, int minWidth, int maxWidth)
        {
            var names = culture.DateTimeFormat;
            // GetMonthName takes 1-based months, and values outside its accepted range throw.
            var result = names.GetMonthName(month);
            // A full name longer than maxWidth is replaced by the abbreviation, which is not
            // shortened further even if still too long. A name shorter than minWidth is padded
            // with trailing spaces.
            if (result.Length > maxWidth)
            {
                result = names.GetAbbreviatedMonthName(month);
            }
            if (result.Length < minWidth)
            {
                result = result.PadRight(minWidth);
            }
            return result;
        }

        public override string dayName(int day, int minWidth, int maxWidth)
        {
            var names = culture.DateTimeFormat;
            // Taking day modulo 7 maps 7 to DayOfWeek 0, Sunday. So 1 to 6 give Monday to Saturday
            // and 7 gives Sunday.
            var day2 = (DayOfWeek)(day % 7);
            var result = names.GetDayName(day2);
            if (result.Length > maxWidth)
            {
                result = names.GetAbbreviatedDayName(day2);
            }
            if (result.Length < minWidth)
            {
                result = result.PadRight(minWidth);
            }
            return result;
        }

    }
}
