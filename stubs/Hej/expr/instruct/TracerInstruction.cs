// Plain stand-in: the shared part of the core engine's ComponentTracer and TraceExpression.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a wrapper that notifies a trace listener around the evaluation of its child.</summary>
    public abstract class TracerInstruction : Instruction
    {
        private readonly Operand baseOp;

        protected TracerInstruction(Expression child)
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
    }
}
