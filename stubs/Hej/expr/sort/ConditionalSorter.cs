// Plain stand-in for the core engine's ConditionalSorter class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a document sorter applied only when a condition holds.</summary>
    public class ConditionalSorter : Expression
    {
        private readonly Operand conditionOp;
        private readonly Operand sorterOp;

        public ConditionalSorter(Expression condition, DocumentSorter sorter)
        {
            conditionOp = new Operand(this, condition, OperandRole.SINGLE_ATOMIC);
            sorterOp = new Operand(this, sorter, OperandRole.SAME_FOCUS_ACTION);
        }

        public Expression getCondition()
        {
            return conditionOp.getChildExpression();
        }

        public DocumentSorter getDocumentSorter()
        {
            return (DocumentSorter)sorterOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(conditionOp, sorterOp);
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            if (getCondition().effectiveBooleanValue(context))
            {
                return getDocumentSorter().iterate(context);
            }
            return getDocumentSorter().getBaseExpression().iterate(context);
        }

        public override string getExpressionName()
        {
            return "conditionalSort";
        }
    }
}
