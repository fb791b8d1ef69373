// Plain stand-in for the core engine's AxisExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a path step: an axis (an AxisInfo code) and a node test (null stands for node(), any node).</summary>
    public class AxisExpression : Expression
    {
        private readonly int axis;
        private readonly NodeTest test;

        public AxisExpression(int axis, NodeTest nodeTest)
        {
            this.axis = axis;
            test = nodeTest ?? AnyNodeTest.getInstance();
        }

        public int getAxis()
        {
            return axis;
        }

        public NodeTest getNodeTest()
        {
            return test;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            AxisExpression a = new AxisExpression(axis, test);
            ExpressionTool.copyLocationInfo(this, a);
            return a;
        }

        public override Expression simplify()
        {
            return this;
        }

        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            return this;
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            return this;
        }

        /// <summary>At most one node for a named attribute, any number otherwise.</summary>
        protected internal override int computeCardinality()
        {
            return axis == AxisInfo.ATTRIBUTE && test is NameTest ? StaticProperty.ALLOWS_ZERO_OR_ONE : StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        /// <summary>The node test: the step selects nodes that it matches.</summary>
        public override ItemType getItemType()
        {
            return test;
        }

        public override int getImplementationMethod()
        {
            return ITERATE_METHOD;
        }

        public override int getIntrinsicDependencies()
        {
            return StaticProperty.DEPENDS_ON_CONTEXT_ITEM;
        }

        public override string getStreamerName()
        {
            return "AxisExpression";
        }

        public override string getExpressionName()
        {
            return "axisStep";
        }

        public override string toShortString()
        {
            return AxisInfo.axisName[axis] + "::" + test;
        }
    }
}
