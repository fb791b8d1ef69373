// Plain stand-in for the core engine's SimpleStepExpression class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a path step applied to a start that is a single node.</summary>
    public class SimpleStepExpression : SlashExpression
    {
        public SimpleStepExpression(Expression start, Expression step) : base(start, step)
        {
        }
    }
}
