// Plain stand-in for the core engine's UserFunctionParameter class: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a parameter of a user-defined function: name, required type, slot and streamability.</summary>
    public class UserFunctionParameter : LocalBinding
    {
        private StructuredQName parameterName;
        private SequenceType requiredType;
        private int slotNumber = -999;
        private bool indexed;
        private FunctionStreamability functionStreamability = FunctionStreamability.UNCLASSIFIED;

        public StructuredQName getVariableQName()
        {
            return parameterName;
        }

        public void setVariableQName(StructuredQName name)
        {
            parameterName = name;
        }

        public SequenceType getRequiredType()
        {
            return requiredType;
        }

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
        }

        public int getLocalSlotNumber()
        {
            return slotNumber;
        }

        public void setSlotNumber(int slot)
        {
            slotNumber = slot;
        }

        public void setIndexedVariable()
        {
            indexed = true;
        }

        public FunctionStreamability getFunctionStreamability()
        {
            // Always UNCLASSIFIED in this stub, which has no setter; the engine's class lets the
            // compiler set it.
            return functionStreamability;
        }

        public Sequence evaluateVariable(XPathContext context)
        {
            return context.getStackFrame().getStackFrameValues()[slotNumber];
        }
    }
}
