// Plain stand-in for the core engine's Characters: special character constants; only the member that src/ uses.
namespace Saxon.Hej.str
{
    public static class Characters
    {
        /// <summary>
        /// A private-use character that the XQuery emitter writes around enclosed expressions, so that
        /// the escaping stage leaves their contents alone. The code point is this stand-in's own choice
        /// (the first code point of the Private Use Area); it only has to be one that text never holds.
        /// </summary>
        public const char PUA_MINUS_BRACE = '\uE000';
    }
}
