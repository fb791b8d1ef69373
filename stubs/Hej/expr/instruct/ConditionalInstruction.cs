// Plain stand-in for the core engine's ConditionalInstruction interface: only the members that src/ uses.

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for an instruction that chooses between branches (a marker; it has no members).</summary>
    public interface ConditionalInstruction
    {
    }
}
