// Plain stand-in for the core engine's OnEmptyExpr class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the content of an xsl:on-empty instruction.</summary>
    public class OnEmptyExpr : UnaryExpression
    {
        public OnEmptyExpr(Expression @base) : base(@base)
        {
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            return getBaseExpression().iterate(context);
        }

        public override string getExpressionName()
        {
            return "onEmpty";
        }
    }
}
