// Plain stand-in for the core engine's StaticFunctionCall class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a static call of a known function: the target and the argument operands.</summary>
    public class StaticFunctionCall : Expression
    {
        private readonly Function target;
        private readonly OperandArray operanda;

        public StaticFunctionCall(Function target, Expression[] arguments)
        {
            this.target = target;
            operanda = new OperandArray(this, arguments, OperandRole.NAVIGATE);
        }

        public virtual Function getTargetFunction()
        {
            return target;
        }

        public OperandArray getOperanda()
        {
            return operanda;
        }

        public Expression getArg(int n)
        {
            return operanda.getOperand(n).getChildExpression();
        }

        public int getArity()
        {
            return operanda.getNumberOfOperands();
        }

        public Expression[] getArguments()
        {
            Expression[] args = new Expression[getArity()];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = getArg(i);
            }
            return args;
        }

        public override IEnumerable<Operand> operands()
        {
            return operanda;
        }

        public override string getExpressionName()
        {
            return "staticFunctionCall";
        }
    }
}
