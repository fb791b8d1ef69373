// Plain stand-in for the core engine's ComponentTracer class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a wrapper that notifies a trace listener around the body of a component.</summary>
    public class ComponentTracer : Instruction
    {
        private readonly Operand baseOp;

        public ComponentTracer(Expression child)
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
            return "componentTracer";
        }
    }
}
