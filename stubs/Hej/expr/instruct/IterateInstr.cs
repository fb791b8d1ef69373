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
