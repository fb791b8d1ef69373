// Plain stand-in for the core engine's NotationSet: only the members that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>A set of declared notations, used to validate xs:NOTATION values.</summary>
    public interface NotationSet
    {
        bool isDeclaredNotation(string uri, string local);
    }
}
