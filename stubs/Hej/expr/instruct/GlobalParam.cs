// Plain stand-in for the core engine's GlobalParam class: only the members that src/ uses.

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a global parameter: a global variable whose value may be supplied from outside.</summary>
    public class GlobalParam : GlobalVariable
    {
    }
}
