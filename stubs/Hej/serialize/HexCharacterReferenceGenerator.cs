// Plain stand-in for the core engine's HexCharacterReferenceGenerator: only the members that src/ uses.
namespace Saxon.Hej.serialize
{
    /// <summary>Writes character references in hexadecimal, such as &amp;#x20AC;.</summary>
    public sealed class HexCharacterReferenceGenerator : CharacterReferenceGenerator
    {
        public static readonly HexCharacterReferenceGenerator THE_INSTANCE = new HexCharacterReferenceGenerator();

        private HexCharacterReferenceGenerator() { }

        public string makeReference(int charval) { return "&#x" + charval.ToString("x") + ";"; }
    }
}
