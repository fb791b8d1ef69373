// Plain stand-in for the core engine's ForExpression class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a for expression.</summary>
    public class ForExpression : Assignation
    {
        public override string getExpressionName()
        {
            return "for";
        }
    }
}
