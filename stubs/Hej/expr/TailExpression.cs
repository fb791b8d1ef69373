// Plain stand-in for the core engine's TailExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the items of a sequence from a start position (1-based) onwards.</summary>
    public class TailExpression : UnaryExpression
    {
        private readonly int start;

        public TailExpression(Expression @base, int start) : base(@base)
        {
            this.start = start;
        }

        public int getStart()
        {
            return start;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            TailExpression t = new TailExpression(getBaseExpression().copy(rebindings), start);
            ExpressionTool.copyLocationInfo(this, t);
            return t;
        }

        public override string getExpressionName()
        {
            return "tail";
        }
    }
}
