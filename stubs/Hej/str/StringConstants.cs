// Plain stand-in for the core engine's StringConstants: commonly used UnicodeString constants.
namespace Saxon.Hej.str
{
    public static class StringConstants
    {
        public static readonly UnicodeString SINGLE_SPACE = StringView.of(" ");
    }
}
