// Plain stand-in for the core engine's OperandUsage enum: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for how a parent expression consumes an operand (streamability terms).</summary>
    public enum OperandUsage
    {
        ABSORPTION,
        INSPECTION,
        TRANSMISSION,
        NAVIGATION
    }
}
