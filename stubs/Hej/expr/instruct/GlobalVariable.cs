// Plain stand-in for the core engine's GlobalVariable class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a global variable: name, required type, select expression and the
    /// flags that the compiler and optimizer set.</summary>
    public class GlobalVariable : Actor, Binding
    {
        private StructuredQName variableQName;
        private SequenceType requiredType;
        private bool indexed;
        private bool isPrivateVar;
        private bool assignable;
        private GlobalVariable originalVariable;
        private readonly List<BindingReference> references = new List<BindingReference>();

        public void init(Expression select, StructuredQName qName)
        {
            setBody(select);
            setVariableQName(qName);
        }

        public override SymbolicName getSymbolicName()
        {
            return new SymbolicName(StandardNames.XSL_VARIABLE, variableQName);
        }

        public override StructuredQName getObjectName()
        {
            return variableQName;
        }

        public StructuredQName getVariableQName()
        {
            return variableQName;
        }

        public void setVariableQName(StructuredQName name)
        {
            variableQName = name;
        }

        public SequenceType getRequiredType()
        {
            return requiredType;
        }

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
        }

        public bool isAssignable()
        {
            return assignable;
        }

        public bool isPrivate()
        {
            return isPrivateVar;
        }

        public void setIndexedVariable()
        {
            indexed = true;
        }

        public bool isIndexedVariable()
        {
            return indexed;
        }

        public void setOriginalVariable(GlobalVariable var)
        {
            originalVariable = var;
        }

        public void registerReference(BindingReference reference)
        {
            references.Add(reference);
        }

        /// <summary>True if no reference to the variable has been registered.</summary>
        public bool isUnused()
        {
            return references.Count == 0;
        }

        /// <summary>Records that the select expression uses local variables, held in the given frame.</summary>
        public void setContainsLocals(SlotManager map)
        {
            setStackFrameMap(map);
        }

        public void typeCheck(ExpressionVisitor visitor)
        {
            // This stub always throws, while the engine's GlobalVariable type-checks its select
            // expression against the required type.
            throw new NotSupportedException("GlobalVariable.typeCheck: needs the full engine, which this stand-in does not contain");
        }

        public Sequence evaluateVariable(XPathContext context)
        {
            // This stub always throws, while the engine's GlobalVariable evaluates the variable
            // and returns its value for the given context.
            throw new NotSupportedException("GlobalVariable.evaluateVariable: needs the full engine, which this stand-in does not contain");
        }
    }
}
