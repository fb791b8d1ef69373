// Plain stand-in for the core engine's SubstringMatcher interface: only the members that src/ calls.
using Saxon.Hej.str;

namespace Saxon.Hej.lib
{
    /// <summary>A collation that can also find one string within another.</summary>
    public interface SubstringMatcher : StringCollator
    {
    }
}
