// Plain stand-in for the core engine's HTMLEntityReferenceGenerator: only the members that src/ uses.
using System.Net;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// Writes an HTML entity reference (such as &amp;eacute;) where HTML defines one, else a
    /// decimal or hexadecimal character reference.
    /// </summary>
    public sealed class HTMLEntityReferenceGenerator : CharacterReferenceGenerator
    {
        public static readonly HTMLEntityReferenceGenerator DECIMAL = new HTMLEntityReferenceGenerator(DecimalCharacterReferenceGenerator.THE_INSTANCE);
        public static readonly HTMLEntityReferenceGenerator HEX = new HTMLEntityReferenceGenerator(HexCharacterReferenceGenerator.THE_INSTANCE);

        private readonly CharacterReferenceGenerator fallback;

        private HTMLEntityReferenceGenerator(CharacterReferenceGenerator fallback)
        {
            this.fallback = fallback;
        }

        public string makeReference(int charval)
        {
            string encoded = WebUtility.HtmlEncode(char.ConvertFromUtf32(charval));
            if (encoded.StartsWith("&") && !encoded.StartsWith("&#"))
            {
                return encoded;
            }
            return fallback.makeReference(charval);
        }
    }
}
