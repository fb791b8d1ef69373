// Plain stand-in for the core engine's GeneralComparison20 class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a general comparison evaluated with XPath 2.0 rules.</summary>
    public class GeneralComparison20 : GeneralComparison
    {
        public GeneralComparison20(Expression p0, int op, Expression p1) : base(p0, op, p1)
        {
        }
    }
}
