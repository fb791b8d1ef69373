// Plain stand-in for the core engine's CharacterReferenceGenerator interface: only what the emitters use.
namespace Saxon.Hej.serialize
{
    /// <summary>Writes a character reference (such as &amp;#x20AC;) for a character that cannot be output as itself.</summary>
    public interface CharacterReferenceGenerator
    {
        string makeReference(int charval);
    }
}
