// Plain stand-in for the core engine's library of constructor functions: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.functions.registry
{
    /// <summary>
    /// The library of constructor functions (xs:date#1 and the like). Building a cast expression for a
    /// named atomic type is engine work, so binding throws.
    /// </summary>
    public class ConstructorFunctionLibrary : FunctionLibrary
    {
        private readonly Configuration config;

        public ConstructorFunctionLibrary(Configuration config)
        {
            this.config = config;
        }

        public virtual bool isAvailable(SymbolicName.F functionName, int languageLevel)
        {
            throw new NotSupportedException("constructor function lookup: needs the full engine, which this stand-in does not contain");
        }

        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
        {
            throw new NotSupportedException("constructor function binding: needs the full engine, which this stand-in does not contain");
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            throw new NotSupportedException("constructor function item: needs the full engine, which this stand-in does not contain");
        }

        public virtual FunctionLibrary copy()
        {
            return new ConstructorFunctionLibrary(config);
        }
    }
}
