// Plain stand-in for the core engine's UserFunctionCall class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a static call of a user-defined function: the function name, the
    /// arguments and the function once it is bound.</summary>
    public class UserFunctionCall : Expression
    {
        private StructuredQName functionName;
        private UserFunction function;
        private OperandArray operanda = new OperandArray(null, new Expression[0], OperandRole.NAVIGATE);
        private bool beingInlined;

        public void setFunctionName(StructuredQName name)
        {
            functionName = name;
        }

        public UserFunction getFunction()
        {
            return function;
        }

        public void setArguments(Expression[] args)
        {
            operanda = new OperandArray(this, args, OperandRole.NAVIGATE);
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

        public bool isBeingInlined()
        {
            return beingInlined;
        }

        public void setBeingInlined(bool inlined)
        {
            beingInlined = inlined;
        }

        public override IEnumerable<Operand> operands()
        {
            return operanda;
        }

        /// <summary>The component that a call resolves to at run time (after overriding): needs the full engine.</summary>
        public Component getTargetComponent(XPathContext context)
        {
            throw needsEngine("UserFunctionCall.getTargetComponent");
        }

        public UserFunction getTargetFunction(XPathContext context)
        {
            throw needsEngine("UserFunctionCall.getTargetFunction");
        }

        public Sequence[] evaluateArguments(XPathContext context, bool streamed)
        {
            throw needsEngine("UserFunctionCall.evaluateArguments");
        }

        public override string getExpressionName()
        {
            return "userFunctionCall";
        }
    }
}
