// Plain stand-in for the core engine's library of the functions declared in a stylesheet: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.style
{
    /// <summary>
    /// The functions declared in a stylesheet package, looked up in the package's component index;
    /// binding a call to a stylesheet function is engine work.
    /// </summary>
    public class StylesheetFunctionLibrary : FunctionLibrary
    {
        private readonly StylesheetPackage package;

        public virtual bool isAvailable(SymbolicName.F functionName, int languageLevel)
        {
            return package.getComponentIndex().ContainsKey(functionName);
        }

        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
        {
            if (!isAvailable(functionName, 0))
            {
                return null;
            }
            throw new NotSupportedException("binding a stylesheet function call: needs the full engine, which this stand-in does not contain");
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            if (!isAvailable(functionName, 0))
            {
                return null;
            }
            throw new NotSupportedException("stylesheet function item: needs the full engine, which this stand-in does not contain");
        }

        public virtual FunctionLibrary copy()
        {
            return this;
        }
    }
}
