// Plain stand-in for the core engine's GeneralComparison10 class: only the members that src/ uses.

namespace Saxon.Hej.expr.compat
{
    /// <summary>Stand-in for a general comparison evaluated with XPath 1.0 (backwards-compatible) rules.</summary>
    public class GeneralComparison10 : BinaryExpression
    {
        public GeneralComparison10(Expression p0, int op, Expression p1) : base(p0, op, p1)
        {
        }

        public override string getExpressionName()
        {
            return "gc10";
        }
    }
}
