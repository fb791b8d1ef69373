// Plain stand-in for the core engine's IntegratedFunctionCall class: only the members that src/ uses.
using Saxon.Hej.lib;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a call of an integrated extension function.</summary>
    public class IntegratedFunctionCall : Expression
    {
        private readonly ExtensionFunctionCall function;

        public ExtensionFunctionCall getFunction()
        {
            return function;
        }
    }
}
