// Plain stand-in for the core engine's LocalParam class: only the members that src/ uses.

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a local xsl:param of a template or iteration.</summary>
    public class LocalParam : Instruction
    {
        public override string getExpressionName()
        {
            return "param";
        }
    }
}
