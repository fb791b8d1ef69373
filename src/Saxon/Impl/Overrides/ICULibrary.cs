/*
 * Reports that an ICU collator is available and that there is no numberer. It creates UCA
 * collators for any URI. It also turns a Locale's string form into a hyphenated language tag.
 */
using System;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr.number;
using Saxon.Hej.lib;
using Saxon.Eej.expr.sort;

namespace Saxon.Impl.Overrides
{

    public class ICULibrary
    {

        public static bool isICUCollatorAvailable()
        {
            return true;
        }

        public static bool hasNumberer()
        {
            return false;
        }

        public static StringCollator makeICUCollator(String uri, Configuration config)
        {
            return new UcaCollatorUsingIcu(uri);
        }

        public static String getLanguageTag(Locale locale)
        {
            // Keeps at most the first two underscore-separated parts and joins them with a hyphen.
            // So "en" stays "en", "en_GB" gives "en-GB", and "en_GB_x" also gives "en-GB".
            String full = locale.ToString();
            int u = full.IndexOf('_');
            if (u < 0)
            {
                return full;
            }
            int u2 = full.IndexOf('_', u + 1);
            if (u2 < 0)
            {
                return full.Replace('_', '-');
            }
            else
            {
                return full.Substring(0, u2).Replace('_', '-');
            }
        }


    }
}
