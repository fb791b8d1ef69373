// Plain stand-in for the core engine's AlphanumericCollator class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.lib;
using Saxon.Hej.str;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a collator that splits strings into runs of digits and of other
    /// characters: digit runs compare as numbers, other runs with a base collator.</summary>
    public class AlphanumericCollator : StringCollator
    {
        private readonly StringCollator baseCollator;

        public AlphanumericCollator(StringCollator baseCollator)
        {
            this.baseCollator = baseCollator;
        }

        public string getCollationURI()
        {
            // This stub always throws here, unlike Saxon, whose collator returns a collation URI.
            throw new NotSupportedException("AlphanumericCollator.getCollationURI: the URI is known only to the full engine's collation factory");
        }

        private static List<string> split(string s)
        {
            List<string> runs = new List<string>();
            int start = 0;
            for (int i = 1; i <= s.Length; i++)
            {
                if (i == s.Length || char.IsDigit(s[i]) != char.IsDigit(s[start]))
                {
                    runs.Add(s.Substring(start, i - start));
                    start = i;
                }
            }
            return runs;
        }

        public int compareStrings(UnicodeString a, UnicodeString b)
        {
            List<string> r1 = split(a.ToString());
            List<string> r2 = split(b.ToString());
            for (int i = 0; i < r1.Count && i < r2.Count; i++)
            {
                string p = r1[i];
                string q = r2[i];
                int c;
                if (char.IsDigit(p[0]) && char.IsDigit(q[0]))
                {
                    c = System.Numerics.BigInteger.Parse(p).CompareTo(System.Numerics.BigInteger.Parse(q));
                }
                else
                {
                    c = baseCollator.compareStrings(StringView.of(p), StringView.of(q));
                }
                if (c != 0)
                {
                    return c;
                }
            }
            return r1.Count.CompareTo(r2.Count);
        }

        public bool comparesEqual(UnicodeString a, UnicodeString b)
        {
            return compareStrings(a, b) == 0;
        }

        public AtomicMatchKey getCollationKey(UnicodeString value)
        {
            return baseCollator.getCollationKey(value);
        }
    }
}
