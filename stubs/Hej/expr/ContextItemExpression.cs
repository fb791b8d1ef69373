// Plain stand-in for the core engine's ContextItemExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the context item expression ".".</summary>
    public class ContextItemExpression : Expression
    {
        private ItemType staticType = AnyItemType.getInstance();

        public override Expression simplify()
        {
            return this;
        }

        /// <summary>Keeps the static type of the context item.</summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            // This stub only records the type. If the static context says there is no context
            // item, it still returns normally, whereas the library's typeCheck reports an error.
            staticType = contextInfo.getItemType();
            return this;
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            return this;
        }

        public override ItemType getItemType()
        {
            return staticType;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            // The copy starts again with the static type item(), so type information recorded by
            // typeCheck is lost; the library's copy keeps the static context information of the
            // original.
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

        public override string getStreamerName()
        {
            return "ContextItemExpr";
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
