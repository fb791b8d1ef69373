// Plain stand-in for the core engine's IterateInstr class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:iterate: select, the initial parameter values, the action and on-completion.</summary>
    public class IterateInstr : Instruction
    {
        private readonly Operand selectOp;
        private readonly Operand actionOp;
        private readonly Operand initiallyOp;
        private readonly Operand onCompletionOp;

        public IterateInstr(Expression select, Expression initiallyExp, Expression action, Expression onCompletion)
        {
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLING_SELECT);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
            initiallyOp = new Operand(this, initiallyExp, OperandRole.SAME_FOCUS_ACTION);
            onCompletionOp = new Operand(this, onCompletion, OperandRole.SAME_FOCUS_ACTION);
        }

        public Expression getSelectExpression()
        {
            return selectOp.getChildExpression();
        }

        public Expression getActionExpression()
        {
            return actionOp.getChildExpression();
        }

        public Expression getInitiallyExp()
        {
            return initiallyOp.getChildExpression();
        }

        public Expression getOnCompletion()
        {
            return onCompletionOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(selectOp, actionOp, initiallyOp, onCompletionOp);
        }

        public override string getExpressionName()
        {
            return "iterate";
        }
    }
}
