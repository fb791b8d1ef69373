// Plain stand-in for the core engine's StringTool: static string helpers; only the members that src/ calls.
using Saxon.Ejava.lang;
using Saxon.Hej.z;

namespace Saxon.Hej.str
{
    public static class StringTool
    {
        /// <summary>The code points of a .NET string.</summary>
        public static IntIterator codePoints(string s)
        {
            return StringView.of(s).codePoints();
        }

        public static void appendRepeated(StringBuilder builder, char ch, int count)
        {
            for (int i = 0; i < count; i++)
            {
                builder.append(ch);
            }
        }

        public static void prependRepeated(StringBuilder builder, char ch, int count)
        {
            if (count <= 0)
            {
                return;
            }
            string existing = builder.ToString();
            builder.setLength(0);
            builder.append(new string(ch, count));
            builder.append(existing);
        }
    }
}
