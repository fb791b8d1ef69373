// Plain stand-in for the core engine's library of the functions declared in a query: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.query
{
    /// <summary>The functions declared in the modules of a query, found by name and arity.</summary>
    public class XQueryFunctionLibrary : FunctionLibrary
    {
        private readonly Configuration config;
        private readonly Dictionary<SymbolicName, XQueryFunction> functions = new Dictionary<SymbolicName, XQueryFunction>();

        public XQueryFunctionLibrary(Configuration config)
        {
            this.config = config;
        }

        /// <summary>Register a declared function; a second declaration with the same name and arity is an error.</summary>
        public void declareFunction(XQueryFunction function)
        {
            SymbolicName key = function.getIdentificationKey();
            if (functions.TryGetValue(key, out XQueryFunction existing) && existing != function)
            {
                throw new XPathException("Duplicate definition of function " + function.getFunctionName().getDisplayName(), "XQST0034");
            }
            functions[key] = function;
        }

        public IEnumerable<XQueryFunction> getFunctionDefinitions()
        {
            return functions.Values;
        }

        public virtual bool isAvailable(SymbolicName.F functionName, int languageLevel)
        {
            return functions.ContainsKey(functionName);
        }

        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
        {
            if (!functions.ContainsKey(functionName))
            {
                return null;
            }
            UserFunctionCall call = new UserFunctionCall();
            call.setFunctionName(functionName.getComponentName());
            call.setArguments(staticArgs);
            return call;
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            functions.TryGetValue(functionName, out XQueryFunction fn);
            return fn == null ? null : fn.getUserFunction();
        }

        public virtual FunctionLibrary copy()
        {
            XQueryFunctionLibrary lib = new XQueryFunctionLibrary(config);
            foreach (KeyValuePair<SymbolicName, XQueryFunction> e in functions)
            {
                lib.functions[e.Key] = e.Value;
            }
            return lib;
        }
    }
}
