// Plain stand-in for the core engine's Assignation class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an expression that binds a range variable (let, for, some, every): it
    /// keeps the variable name, required type, slot number, the sequence and the action.</summary>
    public abstract class Assignation : Expression, LocalBinding
    {
        private readonly Operand sequenceOp;
        private readonly Operand actionOp;
        protected int slotNumber = -999;
        protected StructuredQName variableName;
        protected SequenceType requiredType;
        protected bool isIndexed;

        protected Assignation()
        {
            sequenceOp = new Operand(this, null, OperandRole.NAVIGATE);
            actionOp = new Operand(this, null, OperandRole.SAME_FOCUS_ACTION);
        }

        public Operand getSequenceOp()
        {
            return sequenceOp;
        }

        public Operand getActionOp()
        {
            return actionOp;
        }

        public Expression getSequence()
        {
            return sequenceOp.getChildExpression();
        }

        public void setSequence(Expression sequence)
        {
            sequenceOp.setChildExpression(sequence);
        }

        public Expression getAction()
        {
            return actionOp.getChildExpression();
        }

        public void setAction(Expression action)
        {
            actionOp.setChildExpression(action);
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(sequenceOp, actionOp);
        }

        public StructuredQName getVariableQName()
        {
            return variableName;
        }

        public void setVariableQName(StructuredQName name)
        {
            variableName = name;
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

        public void setSlotNumber(int nr)
        {
            slotNumber = nr;
        }

        public void setIndexedVariable()
        {
            isIndexed = true;
        }

        public virtual Sequence evaluateVariable(XPathContext context)
        {
            return context.getStackFrame().getStackFrameValues()[slotNumber];
        }
    }
}
