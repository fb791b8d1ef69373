// Plain stand-in for the core engine's XMLCharacterData: only the members that src/ calls.
namespace Saxon.Hej.serialize.charcode
{
    /// <summary>Which characters XML allows.</summary>
    public static class XMLCharacterData
    {
        /// <summary>True if the code point is allowed in an XML 1.1 document.</summary>
        public static bool isValid11(int ch)
        {
            return (ch >= 1 && ch <= 0xD7FF) || (ch >= 0xE000 && ch <= 0xFFFD) || (ch >= 0x10000 && ch <= 0x10FFFF);
        }
    }
}
