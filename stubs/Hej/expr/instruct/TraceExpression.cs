// Plain stand-in for the core engine's TraceExpression class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a wrapper that notifies a trace listener around the evaluation of an expression.</summary>
    public class TraceExpression : Instruction
    {
        private readonly Operand baseOp;

        public TraceExpression(Expression child)
        {
            baseOp = new Operand(this, child, OperandRole.SAME_FOCUS_ACTION);
        }

        public Expression getChild()
        {
            return baseOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(baseOp);
        }

        public override string getExpressionName()
        {
            return "trace";
        }
    }
}
