// Plain stand-in for the core engine's IdentityComparison class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a node identity or order comparison (is, &lt;&lt;, &gt;&gt;).</summary>
    public class IdentityComparison : BinaryExpression
    {
        private bool generateIdEmulation;

        public IdentityComparison(Expression p0, int op, Expression p1) : base(p0, op, p1)
        {
        }

        public void setGenerateIdEmulation(bool flag)
        {
            generateIdEmulation = flag;
        }
    }
}
