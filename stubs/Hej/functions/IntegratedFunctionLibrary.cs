// Plain stand-in for the core engine's library of integrated extension functions: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.functions
{
    /// <summary>
    /// The library of integrated extension functions of a configuration. src/ registers none, so this
    /// stand-in holds none: it finds no function.
    /// </summary>
    public class IntegratedFunctionLibrary : FunctionLibrary
    {
        public virtual bool isAvailable(SymbolicName.F functionName, int languageLevel)
        {
            return false;
        }

        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
        {
            return null;
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            return null;
        }

        public virtual FunctionLibrary copy()
        {
            return this;
        }
    }
}
