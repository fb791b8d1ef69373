// Plain stand-in for the core engine's UserFunction class: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a user-defined function: name, parameters, result type, body and the
    /// properties the compiler and optimizer set.</summary>
    public class UserFunction : Actor, Function
    {
        /// <summary>How far a call may be moved or merged with others.</summary>
        public enum Determinism
        {
            DETERMINISTIC,
            PROACTIVE,
            ELIDABLE
        }

        private StructuredQName functionName;
        private UserFunctionParameter[] parameterDefinitions = new UserFunctionParameter[0];
        private SequenceType resultType;
        private FunctionStreamability declaredStreamability = FunctionStreamability.UNCLASSIFIED;
        private Determinism determinism = Determinism.PROACTIVE;
        private bool? inlineable;
        private bool inlined;

        public override SymbolicName getSymbolicName()
        {
            return new SymbolicName.F(functionName, getArity());
        }

        public override StructuredQName getObjectName()
        {
            return functionName;
        }

        public StructuredQName getFunctionName()
        {
            return functionName;
        }

        public void setFunctionName(StructuredQName name)
        {
            functionName = name;
        }

        public UserFunctionParameter[] getParameterDefinitions()
        {
            return parameterDefinitions;
        }

        public void setParameterDefinitions(UserFunctionParameter[] parameters)
        {
            parameterDefinitions = parameters;
        }

        public int getArity()
        {
            return parameterDefinitions.Length;
        }

        public FunctionItemType getFunctionItemType()
        {
            SequenceType[] argTypes = new SequenceType[parameterDefinitions.Length];
            for (int i = 0; i < argTypes.Length; i++)
            {
                argTypes[i] = parameterDefinitions[i].getRequiredType();
            }
            return new SpecificFunctionType(argTypes, resultType);
        }

        public string getDescription()
        {
            return (functionName == null ? "anonymous" : functionName.getDisplayName()) + "#" + getArity();
        }

        public Sequence call(XPathContext context, Sequence[] arguments)
        {
            // Always throws here, whereas Saxon's UserFunction evaluates the body with the
            // arguments bound to the function's parameters.
            throw new NotSupportedException("UserFunction.call: needs the full engine, which this stand-in does not contain");
        }

        public SequenceType getArgumentType(int n)
        {
            return parameterDefinitions[n].getRequiredType();
        }

        public void setResultType(SequenceType type)
        {
            resultType = type;
        }

        public FunctionStreamability getDeclaredStreamability()
        {
            return declaredStreamability;
        }

        public void setDeclaredStreamability(FunctionStreamability streamability)
        {
            declaredStreamability = streamability ?? FunctionStreamability.UNCLASSIFIED;
        }

        public Determinism getDeterminism()
        {
            // No member of this stub changes determinism, so this always returns PROACTIVE, unlike
            // Saxon's UserFunction, which has setDeterminism.
            return determinism;
        }

        public virtual bool isMemoFunction()
        {
            return false;
        }

        /// <summary>Whether the function may be inlined: empty until it has been decided.</summary>
        public Saxon.Ejava.util.Optional<bool> isInlineable()
        {
            return inlineable.HasValue ? Saxon.Ejava.util.Optional<bool>.of(inlineable.Value) : Saxon.Ejava.util.Optional<bool>.empty();
        }

        public void setInlineable(bool inlineable)
        {
            this.inlineable = inlineable;
        }

        public void markAsInlined()
        {
            inlined = true;
        }

        /// <summary>Prepares the body for streamed evaluation; nothing to do for an ordinary function.</summary>
        public virtual void prepareForStreaming()
        {
        }
    }
}
