// Plain stand-in for the core engine's DecimalCharacterReferenceGenerator: only the members that src/ uses.
namespace Saxon.Hej.serialize
{
    /// <summary>Writes character references in decimal, such as &amp;#8364;.</summary>
    public sealed class DecimalCharacterReferenceGenerator : CharacterReferenceGenerator
    {
        public static readonly DecimalCharacterReferenceGenerator THE_INSTANCE = new DecimalCharacterReferenceGenerator();

        private DecimalCharacterReferenceGenerator() { }

        public string makeReference(int charval) { return "&#" + charval + ";"; }
    }
}
