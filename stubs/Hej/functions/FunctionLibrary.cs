// Plain stand-in for the core engine's FunctionLibrary interface: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.functions
{
    /// <summary>A library of functions that can bind a static function call by name and arity.</summary>
    public interface FunctionLibrary
    {
        /// <summary>Whether a function with this name and arity exists in the library.</summary>
        bool isAvailable(SymbolicName.F functionName, int languageLevel);

        /// <summary>Bind a static call to an expression, or return null when the library does not hold the function.</summary>
        Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons);

        /// <summary>Get the function as a function item, or null when the library does not hold it.</summary>
        Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext);

        FunctionLibrary copy();
    }
}
