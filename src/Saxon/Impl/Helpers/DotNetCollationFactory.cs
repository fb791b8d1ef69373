/*
 * Builds a StringCollator from a collation URI and its parsed query properties. UCA URIs go
 * directly to an ICU-based collator. Every other URI is mapped onto a .NET CompareInfo and a set
 * of CompareOptions, and the result may then be wrapped for case ordering or alphanumeric
 * comparison. DotNetComparator performs comparison, substring matching and sort-key generation
 * through that CompareInfo with fixed options. Its nested key wrapper gives sort keys byte-wise
 * equality and hashing.
 */
using System;
using System.Globalization;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Eej.expr.sort;
using Saxon.Impl.Overrides;

namespace Saxon.Impl.Helpers
{
    public static class DotNetCollationFactory
    {

        public static StringCollator makeCollation(Configuration config, string uri, Properties props)
        {
            // A UCA URI is returned before any property is checked, so the properties below never
            // apply to it.
            if (uri.StartsWith("http://www.w3.org/2013/collation/UCA"))
            {
                return new UcaCollatorUsingIcu(uri);
            }

            StringCollator collation = null;

            // Any rules property is rejected outright, whatever its value.
            if (props.getProperty("rules") != null)
            {
                throw new XPathException("Rules parameter is not supported in collation URIs on Saxon-CS");
            }

            CompareInfo comparator;
            CompareOptions defaultOptions = CompareOptions.None;

            String lang = props.getProperty("lang");
            if (lang != null)
            {
                // The lang value names a culture whose CompareInfo does the comparing.
                // CreateSpecificCulture turns a neutral name such as "fr" into a specific culture.
                comparator = CultureInfo.CreateSpecificCulture(lang).CompareInfo;
            }
            else
            {
                // When no lang is given, ordering depends on the current thread's culture, so
                // results can vary between machines.
                comparator = CultureInfo.CurrentCulture.CompareInfo;
            }

            String strength = props.getProperty("strength");
            if (strength != null && defaultOptions == CompareOptions.None)
            {
                // Each strength sets a complete base option set, and any other value is an error.
                // Primary ignores case, diacritics and width. Secondary still distinguishes
                // diacritics. Tertiary ignores only width. Identical ignores nothing.
                switch (strength)
                {
                    case "primary":
                        defaultOptions = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace | CompareOptions.IgnoreWidth;
                        break;
                    case "secondary":
                        defaultOptions = CompareOptions.IgnoreCase | CompareOptions.IgnoreWidth;
                        break;
                    case "tertiary":
                        defaultOptions = CompareOptions.IgnoreWidth;
                        break;
                    case "identical":
                        defaultOptions = CompareOptions.None;
                        break;
                    default:
                        throw new XPathException("strength must be primary, secondary, tertiary, or identical");
                }

            }

            String ic = props.getProperty("ignore-case");
            if (ic != null)
            {
                // The ignore-* properties only OR flags onto the options chosen by strength. A
                // value of "no" never clears a flag, so strength=primary with ignore-case=no still
                // ignores case.
                if ("yes" == ic)
                {
                    defaultOptions |= CompareOptions.IgnoreCase;
                }
                else if ("no" != ic)
                {
                    throw new XPathException("ignore-case must be yes or no");
                }
            }

            String igm = props.getProperty("ignore-modifiers");
            if (igm != null)
            {
                if ("yes" == igm)
                {
                    defaultOptions |= CompareOptions.IgnoreNonSpace;
                }
                else if ("no" != igm)
                {
                    throw new XPathException("ignore-modifiers must be yes or no");
                }
            }

            String igs = props.getProperty("ignore-symbols");
            if (igs != null)
            {
                if ("yes" == igs)
                {
                    defaultOptions |= CompareOptions.IgnoreSymbols;
                }
                else if ("no" != igs)
                {
                    throw new XPathException("ignore-symbols must be yes or no");
                }
            }

            String igw = props.getProperty("ignore-width");
            if (igw != null)
            {
                if ("yes" == igw)
                {
                    defaultOptions |= CompareOptions.IgnoreWidth;
                }
                else if ("no" != igw)
                {
                    throw new XPathException("ignore-width must be yes or no");
                }
            }

            if (collation == null)
            {
                // This is the base comparator built from the culture and the options collected
                // above. The case-order and alphanumeric steps may replace or wrap it.
                collation = new DotNetComparator(uri, comparator, defaultOptions);
            }

            String cf = props.getProperty("case-order");
            // Any case-order value other than #default rebuilds the comparator with IgnoreCase
            // added. That comparator is then passed, with the case-order value, to
            // CaseFirstCollator.makeCaseOrderedCollator.
            if (cf != null && "#default" != cf)
            {
                defaultOptions |= CompareOptions.IgnoreCase;
                collation = new DotNetComparator(uri, comparator, defaultOptions);
                collation = CaseFirstCollator.makeCaseOrderedCollator(uri, collation, cf);
            }

            String an = props.getProperty("alphanumeric");
            // The value "yes" wraps the collator built so far. The value "codepoint" ignores it
            // and wraps the codepoint collator instead. The value "no" leaves the collation
            // unchanged.
            if (an != null && "no" != an)
            {
                if ("yes" == an)
                {
                    collation = new AlphanumericCollator(collation);
                }
                else if ("codepoint" == an)
                {
                    collation = new AlphanumericCollator(CodepointCollator.getInstance());
                }
                else
                {
                    throw new XPathException("alphanumeric must be yes, no, or codepoint");
                }
            }

            return collation;
        }
    }

        /// <summary>
        /// Each operation converts its UnicodeString arguments to .NET strings and calls
        /// CompareInfo with the options fixed at construction, so all comparisons and matches
        /// follow the same collation rules.
        /// </summary>
        public class DotNetComparator : SubstringMatcher, StringCollator
        {

            private readonly CompareInfo comparer;
            private readonly CompareOptions options;
            private readonly string collationURI;

            public DotNetComparator(String uri, CompareInfo comparer, CompareOptions options)
            {
                collationURI = uri;
                this.comparer = comparer;
                this.options = options;
            }

            public string getCollationURI()
            {
                return collationURI;
            }

            public int compareStrings(UnicodeString o1, UnicodeString o2)
            {
                // Returns negative, zero or positive, following CompareInfo.Compare with the
                // stored options.
                return comparer.Compare(o1.ToString(), o2.ToString(), options);
            }

            public bool comparesEqual(UnicodeString s1, UnicodeString s2)
            {
                return comparer.Compare(s1.ToString(), s2.ToString(), options) == 0;
            }

            public bool contains(UnicodeString s1, UnicodeString s2)
            {
                // An empty s2 matches at index 0, so it is contained in every string.
                return comparer.IndexOf(s1.ToString(), s2.ToString(), options) >= 0;
            }

            public bool endsWith(UnicodeString s1, UnicodeString s2)
            {
                return comparer.IsSuffix(s1.ToString(), s2.ToString(), options);
            }

            public bool startsWith(UnicodeString s1, UnicodeString s2)
            {
                return comparer.IsPrefix(s1.ToString(), s2.ToString(), options);
            }

            /// <summary>
            /// IndexOf reports where a match starts but not its length, so the end of the matched
            /// region has to be found separately.
            /// </summary>
            public UnicodeString substringAfter(UnicodeString s1, UnicodeString s2)
            {
                String u1 = s1.ToString();
                String u2 = s2.ToString();
                int start = comparer.IndexOf(u1, u2, options);
                if (start < 0)
                {
                    return EmptyUnicodeString.getInstance();
                }
                // The first guess takes the match to be as long as u2, capped at the end of u1.
                int end = Math.Min(start + u2.Length, u1.Length);
                if (comparer.Compare(u1.Substring(start, end - start), u2, options) == 0)
                {
                    return stringValueFrom(u1, end).getUnicodeStringValue();
                }

                // Because of ignoreIdentical() there can be false positives.
                // Cope with this by finding overlapping regions in both directions. Not very efficient,
                // but it seems to be the best that .NET gives us. Perhaps in due course Microsoft
                // will catch up.
                int range = 0;
                bool atEnd;
                bool atStart;
                // Each round moves the candidate end one unit further from the first guess, trying
                // the longer slice first and then the shorter one. With end 4 and start 1, the
                // ends tried are 5, 3, 6, 2, 7, 1, and so on. The shorter side stops once the
                // slice would be shorter than zero characters, and the longer side stops near the
                // end of u1.
                do
                {
                    range++;
                    atStart = end - range < start;
                    // This compares against the .NET string length, in the same units that the
                    // slicing uses.
                    atEnd = end + range >= u1.Length;
                    if (!atEnd)
                    {
                        if (comparer.Compare(u1.Substring(start, end + range - start), u2, options) == 0)
                        {
                            return stringValueFrom(u1, end + range).getUnicodeStringValue();
                        }
                    }
                    if (!atStart)
                    {
                        if (comparer.Compare(u1.Substring(start, end - range - start), u2, options) == 0)
                        {
                            return stringValueFrom(u1, end - range).getUnicodeStringValue();
                        }
                    }
                } while (!(atEnd && atStart));
                // If no slice starting at the match compares equal to u2, the result is empty, the
                // same as when there is no match at all.
                return EmptyUnicodeString.getInstance();
            }

            private StringValue stringValueFrom(String s, int from)
            {
                // Returns the tail of s from index from, as a .NET substring.
                return new StringValue(s.Substring(from));
            }

            public UnicodeString substringBefore(UnicodeString s1, UnicodeString s2)
            {
                String u1 = s1.ToString();
                String u2 = s2.ToString();
                // Only the first match counts. The result is everything before it, or empty when
                // s2 does not occur.
                int start = comparer.IndexOf(u1, u2, options);
                if (start < 0)
                {
                    return EmptyUnicodeString.getInstance();
                }
                // The match index comes from the .NET string, so the .NET string is sliced.
                return StringView.of(u1.Substring(0, start));
            }


            public AtomicMatchKey getCollationKey(UnicodeString value)
            {
                // The sort key uses the same options as compareStrings, so ordering by key follows
                // the same collation settings.
                return new SortKeyWrapper(comparer.GetSortKey(value.ToString(), options));
            }

            public AtomicMatchKey getCollationKey(String value)
            {
                return new SortKeyWrapper(comparer.GetSortKey(value, options));
            }

            /// <summary>
            /// Wraps a .NET SortKey as a match key. Equality and hashing use the raw key bytes, and
            /// ordering uses SortKey.Compare.
            /// </summary>
            private class SortKeyWrapper : AtomicMatchKey
            {

                private readonly SortKey key;

                public SortKeyWrapper(SortKey key)
                {
                    this.key = key;
                }

                public int compareTo(object other)
                {
                    // Accepts either another wrapper or a bare SortKey. Any other type makes the
                    // cast throw.
                    return SortKey.Compare(key, other is SortKeyWrapper wrapper ? wrapper.key : (SortKey)other);
                }

                public override int GetHashCode()
                {
                    byte[] data = key.KeyData;
                    int m = 0x7d6a8521;  // to avoid trivial effects with small strings
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Each byte is shifted by its position modulo 32 and XORed in. For
                        // example, bytes [1, 2] give seed ^ 1 ^ 4.
                        m ^= (data[i] << (i & 0x1f));
                    }
                    return m;
                }

                public override bool Equals(Object obj)
                {
                    // Two keys are equal only when their KeyData arrays have the same length and
                    // identical bytes. The bytes are checked from the last one to the first.
                    if (!(obj is SortKeyWrapper)) return false;
                    byte[] data = key.KeyData;
                    byte[] odata = ((SortKeyWrapper)obj).key.KeyData;
                    if (data.Length != odata.Length) return false;
                    for (int i = data.Length - 1; i >= 0; i--)
                    {
                        if (data[i] != odata[i]) return false;
                    }
                    return true;
                }

                public AtomicValue asAtomic()
                {
                    // Exposes the raw sort-key bytes as an xs:base64Binary value.
                    return new Base64BinaryValue(key.KeyData);

                }

            }
        }
}
