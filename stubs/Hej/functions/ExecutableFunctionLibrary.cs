// Plain stand-in for the core engine's library of user-declared functions: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.functions
{
    /// <summary>A library holding user-declared functions, found by name and arity.</summary>
    public class ExecutableFunctionLibrary : FunctionLibrary
    {
        private readonly Configuration config;
        private readonly Dictionary<SymbolicName.F, UserFunction> functions = new Dictionary<SymbolicName.F, UserFunction>();

        public ExecutableFunctionLibrary(Configuration config)
        {
            this.config = config;
        }

        public virtual void addFunction(UserFunction fn)
        {
            functions[new SymbolicName.F(fn.getFunctionName(), fn.getArity())] = fn;
        }

        public virtual bool isAvailable(SymbolicName.F functionName, int languageLevel)
        {
            return functions.ContainsKey(functionName);
        }

        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
        {
            if (!functions.TryGetValue(functionName, out UserFunction fn))
            {
                return null;
            }
            // In this stub the call gets only the name and arguments, and the UserFunction found
            // above is not attached to it, unlike Saxon's library, which links the call to that
            // function.
            UserFunctionCall call = new UserFunctionCall();
            call.setFunctionName(functionName.getComponentName());
            call.setArguments(staticArgs);
            return call;
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            functions.TryGetValue(functionName, out UserFunction fn);
            return fn;
        }

        public virtual FunctionLibrary copy()
        {
            ExecutableFunctionLibrary efl = new ExecutableFunctionLibrary(config);
            foreach (KeyValuePair<SymbolicName.F, UserFunction> e in functions)
            {
                efl.functions[e.Key] = e.Value;
            }
            return efl;
        }
    }
}
