// Plain stand-in for the core engine's CodepointCollator class: only the members that src/ uses.
using Saxon.Hej.lib;
using Saxon.Hej.str;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for the Unicode codepoint collation: strings compare by their code points.</summary>
    public sealed class CodepointCollator : StringCollator
    {
        private static readonly CodepointCollator THE_INSTANCE = new CodepointCollator();

        private CodepointCollator()
        {
        }

        public static CodepointCollator getInstance()
        {
            return THE_INSTANCE;
        }

        public string getCollationURI()
        {
            return NamespaceConstant.CODEPOINT_COLLATION_URI;
        }

        /// <summary>Compares by code points (not by UTF-16 code units, which order differently above U+FFFF).</summary>
        public static int compareCS(string a, string b)
        {
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                int ca = char.ConvertToUtf32(a, i);
                int cb = char.ConvertToUtf32(b, j);
                if (ca != cb)
                {
                    return ca < cb ? -1 : 1;
                }
                i += char.IsSurrogatePair(a, i) ? 2 : 1;
                j += char.IsSurrogatePair(b, j) ? 2 : 1;
            }
            return i < a.Length ? 1 : j < b.Length ? -1 : 0;
        }

        public int compareStrings(UnicodeString a, UnicodeString b)
        {
            return compareCS(a.ToString(), b.ToString());
        }

        public bool comparesEqual(UnicodeString a, UnicodeString b)
        {
            return a.ToString() == b.ToString();
        }

        public AtomicMatchKey getCollationKey(UnicodeString value)
        {
            return new CodepointKey(value.ToString());
        }

        private sealed class CodepointKey : AtomicMatchKey
        {
            private readonly string value;

            public CodepointKey(string value)
            {
                this.value = value;
            }

            public override bool Equals(object obj)
            {
                return obj is CodepointKey k && k.value == value;
            }

            public override int GetHashCode()
            {
                return value.GetHashCode();
            }
        }
    }
}
