// Plain stand-in for a compiled regular expression of the core engine, built on System.Text.RegularExpressions:
// it is what Configuration.compileRegularExpression can return (src/ compiles XSD pattern facets and
// list separators through that method).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Hej.regex
{
    /// <summary>
    /// An XSD or XPath regular expression, translated to a .NET regular expression. XSD patterns
    /// ("XSD10", "XSD11") are implicitly anchored and treat ^ and $ as ordinary characters; the
    /// XPath flags s, m, i, x and q are honoured. Characters outside the BMP count as two
    /// characters, as they do in .NET.
    /// </summary>
    public sealed class DotNetRegularExpression : RegularExpression
    {
        private readonly Regex regex;
        private readonly string source;

        /// <summary>Compiles the pattern; an invalid pattern or flag is reported as FORX0001/FORX0002.</summary>
        public DotNetRegularExpression(UnicodeString pattern, string flags, string hostLanguage)
        {
            source = pattern.ToString();
            flags ??= "";
            bool xsd = hostLanguage != null && hostLanguage.StartsWith("XSD", StringComparison.Ordinal);
            RegexOptions options = RegexOptions.CultureInvariant;
            bool dotAll = false;
            bool removeWhitespace = false;
            bool literal = false;
            foreach (char f in flags)
            {
                switch (f)
                {
                    case 's': dotAll = true; break;
                    case 'm': options |= RegexOptions.Multiline; break;
                    case 'i': options |= RegexOptions.IgnoreCase; break;
                    case 'x': removeWhitespace = true; break;
                    case 'q': literal = true; break;
                    default:
                        throw new XPathException("Invalid regular expression flag '" + f + "'", "FORX0001");
                }
            }
            string translated = literal ? Regex.Escape(source) : translate(source, xsd, dotAll, (options & RegexOptions.Multiline) != 0, removeWhitespace);
            if (xsd)
            {
                translated = "\\A(?:" + translated + ")\\z";
            }
            try
            {
                regex = new Regex(translated, options);
            }
            catch (ArgumentException e)
            {
                throw new XPathException("Invalid regular expression \"" + source + "\": " + e.Message, "FORX0002");
            }
        }

        /// <summary>Rewrites the XSD/XPath constructs whose .NET meaning differs.</summary>
        private static string translate(string re, bool xsd, bool dotAll, bool multiline, bool removeWhitespace)
        {
            StringBuilder sb = new StringBuilder(re.Length + 16);
            int depth = 0; // Nesting of character classes (subtraction nests them)
            for (int i = 0; i < re.Length; i++)
            {
                char c = re[i];
                if (removeWhitespace && depth == 0 && (c == ' ' || c == '\t' || c == '\n' || c == '\r'))
                {
                    continue;
                }
                if (c == '\\' && i + 1 < re.Length)
                {
                    char e = re[++i];
                    switch (e)
                    {
                        case 's': sb.Append(depth > 0 ? " \\t\\n\\r" : "[ \\t\\n\\r]"); break;
                        case 'S': sb.Append(depth > 0 ? NOT_SPACE.Value : "[^ \\t\\n\\r]"); break;
                        case 'w': sb.Append(depth > 0 ? "\\p{L}\\p{M}\\p{N}\\p{S}" : "[\\p{L}\\p{M}\\p{N}\\p{S}]"); break;
                        case 'W': sb.Append(depth > 0 ? "\\p{P}\\p{Z}\\p{C}" : "[\\p{P}\\p{Z}\\p{C}]"); break;
                        case 'i': sb.Append(depth > 0 ? NAME_START : "[" + NAME_START + "]"); break;
                        case 'I': sb.Append(depth > 0 ? NOT_NAME_START.Value : "[^" + NAME_START + "]"); break;
                        case 'c': sb.Append(depth > 0 ? NAME_CHAR : "[" + NAME_CHAR + "]"); break;
                        case 'C': sb.Append(depth > 0 ? NOT_NAME_CHAR.Value : "[^" + NAME_CHAR + "]"); break;
                        default: sb.Append('\\').Append(e); break;
                    }
                    continue;
                }
                if (c == '[')
                {
                    depth++;
                    sb.Append(c);
                    continue;
                }
                if (c == ']' && depth > 0)
                {
                    depth--;
                    sb.Append(c);
                    continue;
                }
                if (depth == 0)
                {
                    if (c == '.')
                    {
                        sb.Append(dotAll ? "[\\s\\S]" : "[^\\n\\r]");
                        continue;
                    }
                    if (xsd && (c == '^' || c == '$'))
                    {
                        sb.Append('\\').Append(c);
                        continue;
                    }
                    if (c == '$' && !xsd)
                    {
                        // XPath $ matches only at the very end (at line ends too in multi-line mode);
                        // .NET $ would also match before a final newline
                        sb.Append(multiline ? "(?=\\n|\\z)" : "\\z");
                        continue;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        // XML 1.0 (5th edition) name start characters and name characters, as .NET class contents
        private const string NAME_START = ":A-Z_a-z\\u00C0-\\u00D6\\u00D8-\\u00F6\\u00F8-\\u02FF\\u0370-\\u037D\\u037F-\\u1FFF\\u200C-\\u200D\\u2070-\\u218F\\u2C00-\\u2FEF\\u3001-\\uD7FF\\uF900-\\uFDCF\\uFDF0-\\uFFFD";
        private const string NAME_CHAR = NAME_START + "\\-.0-9\\u00B7\\u0300-\\u036F\\u203F-\\u2040";

        // The complements within the BMP, for \S, \I and \C inside a character class
        private static readonly Lazy<string> NOT_SPACE = new Lazy<string>(() => complement(" \\t\\n\\r"));
        private static readonly Lazy<string> NOT_NAME_START = new Lazy<string>(() => complement(NAME_START));
        private static readonly Lazy<string> NOT_NAME_CHAR = new Lazy<string>(() => complement(NAME_CHAR));

        /// <summary>The .NET class contents of the BMP characters that the given class contents do not hold.</summary>
        private static string complement(string contents)
        {
            Regex member = new Regex("[" + contents + "]");
            StringBuilder sb = new StringBuilder();
            int start = -1;
            for (int c = 0; c <= 0x10000; c++)
            {
                bool outside = c < 0x10000 && !member.IsMatch(((char)c).ToString());
                if (outside && start < 0)
                {
                    start = c;
                }
                else if (!outside && start >= 0)
                {
                    sb.Append("\\u").Append(start.ToString("X4")).Append("-\\u").Append((c - 1).ToString("X4"));
                    start = -1;
                }
            }
            return sb.ToString();
        }

        /// <summary>True if the regular expression matches the input (for XSD patterns: the whole input).</summary>
        public bool matches(UnicodeString input)
        {
            return regex.IsMatch(input.ToString());
        }

        /// <summary>The substrings between the matches, as strings (a zero-length match is an error, FORX0003).</summary>
        public AtomicIterator tokenize(UnicodeString input)
        {
            string s = input.ToString();
            List<StringValue> tokens = new List<StringValue>();
            if (s.Length > 0)
            {
                int start = 0;
                foreach (Match m in regex.Matches(s))
                {
                    if (m.Length == 0)
                    {
                        throw new XPathException("The regular expression in tokenize() must not match a zero-length string", "FORX0003");
                    }
                    tokens.Add(new StringValue(s.Substring(start, m.Index - start)));
                    start = m.Index + m.Length;
                }
                tokens.Add(new StringValue(s.Substring(start)));
            }
            return new TokenIterator(tokens);
        }

        public UnicodeString replaceWith(UnicodeString input, Func<UnicodeString, UnicodeString> replacement)
        {
            return StringView.of(regex.Replace(input.ToString(), m => replacement(StringView.of(m.Value)).ToString()));
        }

        public override string ToString()
        {
            return source;
        }

        private sealed class TokenIterator : AtomicIterator
        {
            private readonly List<StringValue> tokens;
            private int index;

            public TokenIterator(List<StringValue> tokens)
            {
                this.tokens = tokens;
            }

            public AtomicValue next() => index < tokens.Count ? tokens[index++] : null;
        }
    }
}
