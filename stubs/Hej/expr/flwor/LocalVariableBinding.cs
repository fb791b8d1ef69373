// Plain stand-in for the core engine's LocalVariableBinding class: only the members that src/ uses.
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.flwor
{
    /// <summary>Stand-in for a local variable bound by a FLWOR clause: name, type and slot.</summary>
    public class LocalVariableBinding : LocalBinding
    {
        private readonly StructuredQName variableName;
        private SequenceType requiredType;
        private int slotNumber = -999;
        private bool indexed;

        public LocalVariableBinding(StructuredQName name, SequenceType type)
        {
            variableName = name;
            requiredType = type;
        }

        public StructuredQName getVariableQName()
        {
            return variableName;
        }

        public SequenceType getRequiredType()
        {
            return requiredType;
        }

        public int getLocalSlotNumber()
        {
            return slotNumber;
        }

        public void setSlotNumber(int nr)
        {
            slotNumber = nr;
        }

        public void setIndexedVariable()
        {
            indexed = true;
        }

        public Sequence evaluateVariable(XPathContext context)
        {
            return context.getStackFrame().getStackFrameValues()[slotNumber];
        }
    }
}
