// Plain stand-in for the core engine's RootExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the root of the tree that contains the context node ("/").</summary>
    public class RootExpression : Expression
    {
        public override Expression copy(RebindingMap rebindings)
        {
            RootExpression r = new RootExpression();
            ExpressionTool.copyLocationInfo(this, r);
            return r;
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.EXACTLY_ONE;
        }

        public override int getIntrinsicDependencies()
        {
            return StaticProperty.DEPENDS_ON_CONTEXT_DOCUMENT;
        }

        public override int getImplementationMethod()
        {
            return EVALUATE_METHOD;
        }

        public override string getExpressionName()
        {
            return "root";
        }

        public override string toShortString()
        {
            return "/";
        }
    }
}
