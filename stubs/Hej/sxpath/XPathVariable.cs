// Plain stand-in for the core engine's XPathVariable (a variable declared in a free-standing XPath context): only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.sxpath
{
    /// <summary>A variable declared in an independent XPath static context: its name, type, slot and default value.</summary>
    public class XPathVariable : Binding
    {
        private StructuredQName name;
        private SequenceType requiredType = SequenceType.ANY_SEQUENCE;
        private Sequence defaultValue;
        private int slotNumber;

        public static XPathVariable make(StructuredQName name)
        {
            XPathVariable v = new XPathVariable();
            v.setVariableQName(name);
            return v;
        }

        public StructuredQName getVariableQName()
        {
            return name;
        }

        public void setVariableQName(StructuredQName name)
        {
            this.name = name;
        }

        public SequenceType getRequiredType()
        {
            return requiredType;
        }

        public void setRequiredType(SequenceType requiredType)
        {
            this.requiredType = requiredType;
        }

        public void setDefaultValue(Sequence defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        public int getLocalSlotNumber()
        {
            return slotNumber;
        }

        public void setSlotNumber(int slotNumber)
        {
            this.slotNumber = slotNumber;
        }

        /// <summary>The value of the variable in the current stack frame.</summary>
        public Sequence evaluateVariable(XPathContext context)
        {
            throw new NotSupportedException("reading an XPath variable: needs the full engine, which this stand-in does not contain");
        }
    }
}
