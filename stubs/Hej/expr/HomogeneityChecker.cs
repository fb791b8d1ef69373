// Plain stand-in for the core engine's HomogeneityChecker class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the check that a path result is all nodes or all atomic values.</summary>
    public class HomogeneityChecker : UnaryExpression
    {
        public HomogeneityChecker(Expression @base) : base(@base)
        {
        }
    }
}
