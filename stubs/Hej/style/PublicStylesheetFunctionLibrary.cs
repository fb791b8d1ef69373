// Plain stand-in for the core engine's view of a stylesheet's public functions: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.style
{
    /// <summary>
    /// A wrapper around a library of stylesheet functions that shows only its public functions. Whether a
    /// function is public is known to the full engine's components; this stand-in hands every lookup on.
    /// </summary>
    public class PublicStylesheetFunctionLibrary : FunctionLibrary
    {
        private readonly FunctionLibrary baseLibrary;

        public PublicStylesheetFunctionLibrary(FunctionLibrary baseLibrary)
        {
            this.baseLibrary = baseLibrary;
        }

        public virtual bool isAvailable(SymbolicName.F functionName, int languageLevel)
        {
            return baseLibrary.isAvailable(functionName, languageLevel);
        }

        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
        {
            return baseLibrary.bind(functionName, staticArgs, env, reasons);
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            return baseLibrary.getFunctionItem(functionName, staticContext);
        }

        public virtual FunctionLibrary copy()
        {
            return new PublicStylesheetFunctionLibrary(baseLibrary.copy());
        }
    }
}
