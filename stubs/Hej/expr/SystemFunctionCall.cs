// Plain stand-in for the core engine's SystemFunctionCall class: only the members that src/ uses.
using Saxon.Hej.functions;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a static call of a system function.</summary>
    public class SystemFunctionCall : StaticFunctionCall
    {
        public SystemFunctionCall(SystemFunction target, Expression[] arguments) : base(target, arguments)
        {
        }

        public new SystemFunction getTargetFunction()
        {
            return (SystemFunction)base.getTargetFunction();
        }

        /// <summary>The target function for evaluation in a dynamic context: the same bound function.</summary>
        public SystemFunction getTargetFunction(XPathContext context)
        {
            return getTargetFunction();
        }

        public override bool isCallOn(System.Type function)
        {
            return function.IsInstanceOfType(getTargetFunction());
        }

        public override string getExpressionName()
        {
            return "functionCall";
        }

        public override string toShortString()
        {
            return getTargetFunction().getFunctionName().getDisplayName() + "(...)";
        }
    }
}
