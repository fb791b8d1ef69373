// Plain stand-in for the core engine's UnicodeBuilder: builds a UnicodeString, on a .NET StringBuilder.
using System.Text;

namespace Saxon.Hej.str
{
    public class UnicodeBuilder
    {
        private readonly StringBuilder sb;

        public UnicodeBuilder()
        {
            sb = new StringBuilder();
        }

        public UnicodeBuilder(int capacity)
        {
            sb = new StringBuilder(capacity);
        }

        /// <summary>Appends one character (for a code point above 0xFFFF use append(int)).</summary>
        public UnicodeBuilder append(char ch)
        {
            sb.Append(ch);
            return this;
        }

        /// <summary>Appends one Unicode code point.</summary>
        public UnicodeBuilder append(int codePoint)
        {
            sb.Append(char.ConvertFromUtf32(codePoint));
            return this;
        }

        public UnicodeBuilder append(string s)
        {
            sb.Append(s);
            return this;
        }

        /// <summary>Appends a string known to hold only Latin-1 characters.</summary>
        public UnicodeBuilder appendLatin(string s)
        {
            sb.Append(s);
            return this;
        }

        public UnicodeBuilder append(UnicodeString s)
        {
            sb.Append(s.ToString());
            return this;
        }

        public UnicodeBuilder accept(UnicodeString s)
        {
            return append(s);
        }

        public bool isEmpty()
        {
            return sb.Length == 0;
        }

        public void clear()
        {
            sb.Clear();
        }

        public UnicodeString toUnicodeString()
        {
            return StringView.tidy(sb.ToString());
        }

        public override string ToString()
        {
            return sb.ToString();
        }
    }
}
