// Plain stand-in for the runtime's java.util.StringTokenizer: only the members that src/ calls.
namespace Saxon.Ejava.util
{
    /// <summary>
    /// Splits a string into tokens separated by runs of delimiter characters. When returnDelims is
    /// true, each delimiter character is also returned as a token of its own.
    /// </summary>
    public class StringTokenizer
    {
        private readonly string str;
        private readonly string delims;
        private readonly bool returnDelims;
        private int position;

        public StringTokenizer(string str, string delims) : this(str, delims, false)
        {
        }

        public StringTokenizer(string str, string delims, bool returnDelims)
        {
            this.str = str;
            this.delims = delims;
            this.returnDelims = returnDelims;
            position = 0;
        }

        private bool isDelim(char c)
        {
            return delims.IndexOf(c) >= 0;
        }

        /// <summary>The position of the next token start at or after pos, skipping delimiters.</summary>
        private int skipDelims(int pos)
        {
            if (returnDelims)
            {
                return pos;
            }
            while (pos < str.Length && isDelim(str[pos]))
            {
                pos++;
            }
            return pos;
        }

        /// <summary>The position just after the token that starts at pos.</summary>
        private int scanToken(int pos)
        {
            if (returnDelims && pos < str.Length && isDelim(str[pos]))
            {
                return pos + 1;
            }
            while (pos < str.Length && !isDelim(str[pos]))
            {
                pos++;
            }
            return pos;
        }

        public bool hasMoreTokens()
        {
            return skipDelims(position) < str.Length;
        }

        /// <summary>The next token; throws NoSuchElementException when there is none.</summary>
        public string nextToken()
        {
            int start = skipDelims(position);
            if (start >= str.Length)
            {
                throw new NoSuchElementException();
            }
            int end = scanToken(start);
            position = end;
            return str.Substring(start, end - start);
        }

        /// <summary>How many more times nextToken() can be called.</summary>
        public int countTokens()
        {
            int count = 0;
            int pos = position;
            while (true)
            {
                pos = skipDelims(pos);
                if (pos >= str.Length)
                {
                    return count;
                }
                pos = scanToken(pos);
                count++;
            }
        }
    }
}
