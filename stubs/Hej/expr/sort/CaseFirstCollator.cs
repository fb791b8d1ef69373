// Plain stand-in for the core engine's CaseFirstCollator class: only the members that src/ uses.
using Saxon.Hej.lib;
using Saxon.Hej.str;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a collator that orders strings with a base collator and, where the base
    /// treats them as equal, puts upper case (or lower case) first.</summary>
    public class CaseFirstCollator : StringCollator
    {
        private readonly StringCollator baseCollator;
        private readonly bool upperFirst;
        private readonly string uri;

        private CaseFirstCollator(StringCollator baseCollator, bool upperFirst, string uri)
        {
            this.baseCollator = baseCollator;
            this.upperFirst = upperFirst;
            this.uri = uri;
        }

        /// <summary>A collator for case-order "upper-first" or "lower-first"; any other value gives the base collator.</summary>
        public static StringCollator makeCaseOrderedCollator(string uri, StringCollator stringCollator, string caseOrder)
        {
            if (caseOrder == "lower-first")
            {
                return new CaseFirstCollator(stringCollator, false, uri);
            }
            if (caseOrder == "upper-first")
            {
                return new CaseFirstCollator(stringCollator, true, uri);
            }
            return stringCollator;
        }

        public string getCollationURI()
        {
            return uri;
        }

        public int compareStrings(UnicodeString a, UnicodeString b)
        {
            int diff = baseCollator.compareStrings(a, b);
            if (diff != 0)
            {
                return diff;
            }
            string s1 = a.ToString();
            string s2 = b.ToString();
            for (int i = 0; i < s1.Length && i < s2.Length; i++)
            {
                char c1 = s1[i];
                char c2 = s2[i];
                if (c1 != c2)
                {
                    if (char.IsLower(c1) && char.IsUpper(c2))
                    {
                        return upperFirst ? 1 : -1;
                    }
                    if (char.IsUpper(c1) && char.IsLower(c2))
                    {
                        return upperFirst ? -1 : 1;
                    }
                    return c1 < c2 ? -1 : 1;
                }
            }
            return s1.Length.CompareTo(s2.Length);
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
