// Plain stand-in for the core engine's FirstItemExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the selection of the first item of a sequence, E[1].</summary>
    public class FirstItemExpression : UnaryExpression
    {
        private FirstItemExpression(Expression @base) : base(@base)
        {
        }

        public static Expression makeFirstItemExpression(Expression @base)
        {
            FirstItemExpression f = new FirstItemExpression(@base);
            ExpressionTool.copyLocationInfo(@base, f);
            return f;
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.ALLOWS_ZERO_OR_ONE;
        }

        public override Item evaluateItem(XPathContext context)
        {
            SequenceIterator iter = getBaseExpression().iterate(context);
            Item result = iter.next();
            iter.close();
            return result;
        }

        public override string getExpressionName()
        {
            return "first";
        }
    }
}
