// Plain stand-in for the core engine's RuleSearchState: only the members that src/ calls.

namespace Saxon.Hej.trans.rules
{
    /// <summary>State kept while the rules of one chain are tried against one item; subclasses cache what they learn.</summary>
    public class RuleSearchState
    {
    }
}
