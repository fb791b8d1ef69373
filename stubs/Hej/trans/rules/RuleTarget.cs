// Plain stand-in for the core engine's RuleTarget interface: only the members that src/ calls.

namespace Saxon.Hej.trans.rules
{
    /// <summary>What a rule invokes when it matches (a template rule, an accumulator rule ...).</summary>
    public interface RuleTarget
    {
    }
}
