/*
 * Builds a Unicode Collation Algorithm collator from the keyword=value pairs in a collation URI,
 * then uses it to compare strings and to make collation keys. The constructor parses the query
 * into a dictionary and reads fallback and lang first. It gets an ICU collator for the language,
 * applies each other pair to a clone of it, and freezes it. The fallback setting decides in every
 * case whether a bad language, keyword or value throws FOCH0002 or is skipped.
 */
using System;
using System.Collections.Generic;
using ICU4N.Globalization;
using ICU4N.Text;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.str;
using Saxon.Hej.trans;

namespace Saxon.Eej.expr.sort
{
    /// <summary>
    /// A collation following the Unicode Collation Algorithm, made by ICU from a collation URI
    /// of the form http://www.w3.org/2013/collation/UCA?keyword=value;... The keywords lang,
    /// strength, alternate, backwards, normalization, caseLevel, caseFirst and numeric are
    /// applied; version is accepted and ignored. With fallback=no (the default is yes) an unknown
    /// keyword, an unsupported value or an unsupported keyword (maxVariable, reorder) is an
    /// error (FOCH0002); otherwise they are ignored.
    /// </summary>
    public class UcaCollatorUsingIcu : StringCollator
    {
        private readonly string uri;
        private readonly Collator collator;

        public UcaCollatorUsingIcu(string uri)
        {
            this.uri = uri;
            // A keyword given twice keeps its last value, because parseQuery overwrites the entry.
            var props = parseQuery(uri);
            // Fallback is on unless the value is exactly "no"; an absent keyword gives null, which
            // also means on.
            bool fallback = !"no".Equals(get(props, "fallback"));
            string lang = get(props, "lang");
            Collator c;
            try
            {
                // With no lang keyword the empty culture name is used, the same one the fallback
                // branch below uses.
                c = Collator.GetInstance(new UCultureInfo(lang ?? ""));
            }
            catch (Exception e)
            {
                if (!fallback)
                {
                    throw new XPathException("Unsupported language " + lang + " in collation URI: " + e.Message, "FOCH0002");
                }
                // With fallback on, an unusable language gets the same collator as when lang is
                // absent.
                c = Collator.GetInstance(new UCultureInfo(""));
            }
            // The settings below are applied to this clone, not to the instance GetInstance
            // returned.
            collator = (Collator)c.Clone();
            // Null when ICU returns a collator of another kind; then alternate, backwards,
            // caseLevel, numeric and caseFirst all go to unsupported.
            RuleBasedCollator rbc = collator as RuleBasedCollator;
            foreach (var entry in props)
            {
                string key = entry.Key;
                string value = entry.Value;
                switch (key)
                {
                    case "fallback":
                    case "lang":
                    case "version":
                        break;
                    case "strength":
                        switch (value)
                        {
                            // Names and digits are interchangeable: strength=2 and
                            // strength=secondary both give Secondary.
                            case "primary": case "1": collator.Strength = CollationStrength.Primary; break;
                            case "secondary": case "2": collator.Strength = CollationStrength.Secondary; break;
                            case "tertiary": case "3": collator.Strength = CollationStrength.Tertiary; break;
                            case "quaternary": case "4": collator.Strength = CollationStrength.Quaternary; break;
                            case "identical": case "5": collator.Strength = CollationStrength.Identical; break;
                            default: unsupported(fallback, key, value); break;
                        }
                        break;
                    case "normalization":
                        if (value == "yes")
                        {
                            collator.Decomposition = NormalizationMode.CanonicalDecomposition;
                        }
                        else if (value == "no")
                        {
                            collator.Decomposition = NormalizationMode.NoDecomposition;
                        }
                        else
                        {
                            unsupported(fallback, key, value);
                        }
                        break;
                    case "alternate":
                        // blanked passes only with fallback on; with fallback=no it reaches
                        // unsupported and throws FOCH0002.
                        if (rbc == null || !(value == "non-ignorable" || value == "shifted" || (value == "blanked" && fallback)))
                        {
                            unsupported(fallback, key, value);
                        }
                        else
                        {
                            // ICU has no "blanked" handling; with fallback it is treated as shifted.
                            rbc.IsAlternateHandlingShifted = value != "non-ignorable";
                        }
                        break;
                    case "backwards":
                        // backwards=yes turns French collation on and no turns it off; setFlag
                        // sends any other value to unsupported.
                        setFlag(fallback, key, value, rbc, (r, v) => r.IsFrenchCollation = v);
                        break;
                    case "caseLevel":
                        setFlag(fallback, key, value, rbc, (r, v) => r.IsCaseLevel = v);
                        break;
                    case "numeric":
                        setFlag(fallback, key, value, rbc, (r, v) => r.IsNumericCollation = v);
                        break;
                    case "caseFirst":
                        // Only upper and lower are taken; any other value, such as off, goes to
                        // unsupported.
                        if (rbc != null && value == "upper")
                        {
                            rbc.IsUpperCaseFirst = true;
                        }
                        else if (rbc != null && value == "lower")
                        {
                            rbc.IsLowerCaseFirst = true;
                        }
                        else
                        {
                            unsupported(fallback, key, value);
                        }
                        break;
                    default:
                        // maxVariable, reorder and unknown keywords.
                        unsupported(fallback, key, value);
                        break;
                }
            }
            // Freezing makes the collator read-only once every setting is in place, so the
            // comparison methods work on fixed settings.
            collator.Freeze();
        }

        private static string get(IDictionary<string, string> props, string key)
        {
            return props.TryGetValue(key, out string v) ? v : null;
        }

        /// <summary>The keyword=value pairs after "?", separated by ";".</summary>
        private static IDictionary<string, string> parseQuery(string uri)
        {
            var props = new Dictionary<string, string>();
            // Without a '?' there are no keywords, and the collator keeps the settings ICU gave it
            // for the language.
            int q = uri.IndexOf('?');
            if (q < 0)
            {
                return props;
            }
            // Empty segments are dropped, so "?;lang=de;;" yields only lang=de.
            foreach (string part in uri.Substring(q + 1).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq);
                // A part with no '=' gets an empty value, which every keyword that checks its
                // value rejects; values are percent-decoded, keys are not.
                string value = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1));
                props[key] = value;
            }
            return props;
        }

        private static void setFlag(bool fallback, string key, string value, RuleBasedCollator rbc, Action<RuleBasedCollator, bool> set)
        {
            // Only exactly yes or no is taken, mapped to true and false.
            if (rbc != null && (value == "yes" || value == "no"))
            {
                set(rbc, value == "yes");
            }
            else
            {
                unsupported(fallback, key, value);
            }
        }

        private static void unsupported(bool fallback, string key, string value)
        {
            // With fallback on, the bad pair is ignored and the collator keeps its earlier
            // setting.
            if (!fallback)
            {
                throw new XPathException("Unsupported collation parameter " + key + "=" + value, "FOCH0002");
            }
        }

        public string getCollationURI()
        {
            return uri;
        }

        public int compareStrings(UnicodeString o1, UnicodeString o2)
        {
            // Both arguments are turned into .NET strings before ICU compares them; the sign of
            // the result gives the order.
            return collator.Compare(o1.ToString(), o2.ToString());
        }

        public bool comparesEqual(UnicodeString s1, UnicodeString s2)
        {
            // Zero means equal at the chosen strength, so with strength=1 strings that differ only
            // in case or accents compare equal.
            return collator.Compare(s1.ToString(), s2.ToString()) == 0;
        }

        /// <summary>The ICU collation key of the string; equal keys mean the strings compare equal.</summary>
        public AtomicMatchKey getCollationKey(UnicodeString value)
        {
            string s = value.ToString();
            // The key holds the source string alongside ICU's sort key bytes.
            return new KeyWrapper(new UcaCollationKeyUsingIcu(s, collator.GetCollationKey(s).ToByteArray()));
        }

        /// <summary>
        /// Gives the key the AtomicMatchKey type; equality and hashing are passed on to the wrapped
        /// key.
        /// </summary>
        private sealed class KeyWrapper : AtomicMatchKey
        {
            private readonly UcaCollationKeyUsingIcu key;

            public KeyWrapper(UcaCollationKeyUsingIcu key)
            {
                this.key = key;
            }

            public override bool Equals(object obj)
            {
                return obj is KeyWrapper other && key.Equals(other.key);
            }

            public override int GetHashCode()
            {
                return key.GetHashCode();
            }
        }
    }
}
