// Plain stand-in for the core engine's Whitespace: only the members that src/ uses.
using System.Text;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;

namespace Saxon.Hej.value
{
    /// <summary>XML whitespace handling: the whitespace facet actions, trimming, tokenizing.</summary>
    public static class Whitespace
    {
        public const int PRESERVE = 0;
        public const int REPLACE = 1;
        public const int COLLAPSE = 2;

        public static bool isWhite(char c)
        {
            return c == ' ' || c == '\t' || c == '\n' || c == '\r';
        }

        public static bool isAllWhite(UnicodeString s)
        {
            return isAllWhite(s.ToString());
        }

        public static bool isAllWhite(string s)
        {
            foreach (char c in s)
            {
                if (!isWhite(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Removes leading and trailing XML whitespace; null stays null.</summary>
        public static string trim(string s)
        {
            return s?.Trim(' ', '\t', '\n', '\r');
        }

        public static UnicodeString trim(UnicodeString s)
        {
            return s == null ? null : StringView.of(trim(s.ToString()));
        }

        /// <summary>Applies the whitespace facet action PRESERVE, REPLACE or COLLAPSE.</summary>
        public static UnicodeString applyWhitespaceNormalization(int action, UnicodeString value)
        {
            switch (action)
            {
                case REPLACE:
                    return StringView.of(replaceWhitespace(value.ToString()));
                case COLLAPSE:
                    return StringView.of(collapseWhitespace(value.ToString()));
                // Here any action other than REPLACE or COLLAPSE, including an unknown code,
                // returns the value unchanged, whereas Saxon's Whitespace throws
                // IllegalArgumentException for an unknown action code.
                default:
                    return value;
            }
        }

        private static string replaceWhitespace(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                sb.Append(isWhite(c) ? ' ' : c);
            }
            return sb.ToString();
        }

        /// <summary>Replaces runs of whitespace by one space and removes leading and trailing whitespace.</summary>
        public static string collapseWhitespace(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            bool pendingSpace = false;
            foreach (char c in s)
            {
                if (isWhite(c))
                {
                    pendingSpace = sb.Length > 0;
                }
                else
                {
                    if (pendingSpace)
                    {
                        sb.Append(' ');
                        pendingSpace = false;
                    }
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>Iterates over the whitespace-separated tokens of a string, as xs:string values.</summary>
        public sealed class Tokenizer : AtomicIterator
        {
            private readonly string input;
            private int position;

            public Tokenizer(UnicodeString input)
            {
                this.input = input.ToString();
            }

            public StringValue next()
            {
                while (position < input.Length && isWhite(input[position]))
                {
                    position++;
                }
                if (position >= input.Length)
                {
                    return null;
                }
                int start = position;
                while (position < input.Length && !isWhite(input[position]))
                {
                    position++;
                }
                return new StringValue(input.Substring(start, position - start));
            }

            AtomicValue AtomicIterator.next()
            {
                return next();
            }
        }
    }
}
