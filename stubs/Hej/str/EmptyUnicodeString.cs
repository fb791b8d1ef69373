// Plain stand-in for the core engine's EmptyUnicodeString: the zero-length UnicodeString.
namespace Saxon.Hej.str
{
    public sealed class EmptyUnicodeString : UnicodeString
    {
        private static readonly EmptyUnicodeString THE_INSTANCE = new EmptyUnicodeString();

        private EmptyUnicodeString()
        {
        }

        public static EmptyUnicodeString getInstance()
        {
            return THE_INSTANCE;
        }

        public override string ToString()
        {
            return "";
        }
    }
}
