// Plain stand-in for the core engine's AxisExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a path step: an axis (an AxisInfo code) and a node test (null for any node).</summary>
    public class AxisExpression : Expression
    {
        private readonly int axis;
        private readonly NodeTest test;

        public AxisExpression(int axis, NodeTest nodeTest)
        {
            this.axis = axis;
            test = nodeTest;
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

        public override int getImplementationMethod()
        {
            return ITERATE_METHOD;
        }

        public override int getIntrinsicDependencies()
        {
            return StaticProperty.DEPENDS_ON_CONTEXT_ITEM;
        }

        public override string getExpressionName()
        {
            return "axisStep";
        }

        public override string toShortString()
        {
            return AxisInfo.axisName[axis] + "::" + (test == null ? "node()" : test.ToString());
        }
    }
}
