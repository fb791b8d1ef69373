// Plain stand-in for the core engine's XQueryFunction (a function declared in a query prolog): only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Hej.query
{
    /// <summary>A function declared in a query: its name, parameters, result type, visibility and compiled form.</summary>
    public class XQueryFunction
    {
        private StructuredQName functionName;
        private readonly List<UserFunctionParameter> arguments = new List<UserFunctionParameter>();
        private SequenceType resultType;
        private UserFunction compiledFunction;
        private bool isPrivateFunction;

        public StructuredQName getFunctionName()
        {
            return functionName;
        }

        public int getNumberOfArguments()
        {
            return arguments.Count;
        }

        public SequenceType[] getArgumentTypes()
        {
            SequenceType[] types = new SequenceType[arguments.Count];
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = arguments[i].getRequiredType();
            }
            return types;
        }

        public SequenceType getResultType()
        {
            return resultType;
        }

        /// <summary>The key that identifies the function: its name and arity.</summary>
        public SymbolicName getIdentificationKey()
        {
            return new SymbolicName.F(functionName, arguments.Count);
        }

        public UserFunction getUserFunction()
        {
            return compiledFunction;
        }

        public bool isPrivate()
        {
            return isPrivateFunction;
        }
    }
}
