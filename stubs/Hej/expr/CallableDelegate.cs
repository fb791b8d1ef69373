// Plain stand-in for the core engine's CallableDelegate class: only the members that src/ uses (a Callable made from a .NET delegate).
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Adapts a lambda (context, arguments) => result to the Callable interface.</summary>
    public class CallableDelegate : Callable
    {
        public delegate Sequence Lambda(XPathContext context, Sequence[] arguments);

        private readonly Lambda lambda;

        public CallableDelegate(Lambda lambda)
        {
            this.lambda = lambda;
        }

        public Sequence call(XPathContext context, Sequence[] arguments)
        {
            return lambda(context, arguments);
        }
    }
}
