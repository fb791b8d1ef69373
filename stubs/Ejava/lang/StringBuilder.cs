// Plain stand-in for the runtime's java.lang.StringBuilder: only the members that src/ calls.
using System.Globalization;

namespace Saxon.Ejava.lang
{
    /// <summary>
    /// A growable string with the Java method names, kept in a .NET StringBuilder.
    /// </summary>
    public class StringBuilder
    {
        private readonly global::System.Text.StringBuilder sb;

        public StringBuilder()
        {
            sb = new global::System.Text.StringBuilder();
        }

        public StringBuilder(int capacity)
        {
            sb = new global::System.Text.StringBuilder(capacity);
        }

        public StringBuilder(string initial)
        {
            sb = new global::System.Text.StringBuilder(initial);
        }

        public StringBuilder append(string s)
        {
            // Java appends the word "null" for a null string.
            sb.Append(s ?? "null");
            return this;
        }

        public StringBuilder append(char c)
        {
            sb.Append(c);
            return this;
        }

        /// <summary>Appends len characters of the array, starting at offset.</summary>
        public StringBuilder append(char[] str, int offset, int len)
        {
            sb.Append(str, offset, len);
            return this;
        }

        public StringBuilder append(int i)
        {
            sb.Append(i.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public StringBuilder append(long l)
        {
            sb.Append(l.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public int length()
        {
            return sb.Length;
        }

        public char charAt(int index)
        {
            return sb[index];
        }

        /// <summary>Truncates, or pads with NUL characters, to the given length.</summary>
        public void setLength(int newLength)
        {
            if (newLength < sb.Length)
            {
                sb.Length = newLength;
            }
            else
            {
                sb.Append('\0', newLength - sb.Length);
            }
        }

        public StringBuilder deleteCharAt(int index)
        {
            sb.Remove(index, 1);
            return this;
        }

        public int indexOf(string s)
        {
            return sb.ToString().IndexOf(s, global::System.StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return sb.ToString();
        }
    }
}
