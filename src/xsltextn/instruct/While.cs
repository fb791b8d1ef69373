using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.trace;
using Saxon.Hej.type;

namespace Saxon.Eej.xsltextn.instruct
{
    /// <summary>
    /// The saxon:while instruction: the body is evaluated, writing to the current output, again
    /// and again for as long as the test is true. The test is evaluated afresh before each round,
    /// so it normally reads a variable that the body changes with saxon:assign.
    /// </summary>
    public class While : Instruction
    {
        private readonly Operand testOp;
        private readonly Operand actionOp;

        public While(Expression test, Expression action)
        {
            testOp = new Operand(this, test, OperandRole.INSPECT);
            actionOp = new Operand(this, action, OperandRole.SAME_FOCUS_ACTION);
        }

        public Expression getTest()
        {
            return testOp.getChildExpression();
        }

        public Expression getAction()
        {
            return actionOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(testOp, actionOp);
        }

        /// <summary>
        /// The result depends on state changed as a side effect (the variables the test reads),
        /// so the instruction must not be moved or evaluated fewer times than written.
        /// </summary>
        public override int getIntrinsicDependencies()
        {
            return StaticProperty.HAS_SIDE_EFFECTS;
        }

        public override bool mayCreateNewNodes()
        {
            return (getAction().getSpecialProperties() & StaticProperty.NO_NODES_NEWLY_CREATED) == 0;
        }

        public override ItemType getItemType()
        {
            return getAction().getItemType();
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            While w = new While(getTest().copy(rebindings), getAction().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, w);
            return w;
        }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            Expression test = getTest();
            Expression action = getAction();
            while (test.effectiveBooleanValue(context))
            {
                action.process(output, context);
            }
            return null;
        }

        public override void export(ExpressionPresenter destination)
        {
            destination.startElement("while", (Expression)this);
            destination.setChildRole("test");
            getTest().export(destination);
            destination.setChildRole("action");
            getAction().export(destination);
            destination.endElement();
        }
    }
}
