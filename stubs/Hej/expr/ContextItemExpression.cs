// Plain stand-in for the core engine's ContextItemExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the context item expression ".".</summary>
    public class ContextItemExpression : Expression
    {
        public override Expression copy(RebindingMap rebindings)
        {
            ContextItemExpression c = new ContextItemExpression();
            ExpressionTool.copyLocationInfo(this, c);
            return c;
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.EXACTLY_ONE;
        }

        public override int getIntrinsicDependencies()
        {
            return StaticProperty.DEPENDS_ON_CONTEXT_ITEM;
        }

        public override int getImplementationMethod()
        {
            return EVALUATE_METHOD;
        }

        public override Item evaluateItem(XPathContext context)
        {
            Item item = context.getContextItem();
            if (item == null)
            {
                throw new XPathException("The context item is absent", "XPDY0002");
            }
            return item;
        }

        public override string getExpressionName()
        {
            return "dot";
        }

        public override string toShortString()
        {
            return ".";
        }
    }
}
