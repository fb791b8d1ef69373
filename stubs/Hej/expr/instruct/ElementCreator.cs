// Plain stand-in for the core engine's ElementCreator class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for an instruction that creates an element: its content and the validation
    /// and namespace options; the name and namespaces of the new element depend on the kind of
    /// instruction and are left to the full engine.</summary>
    public abstract class ElementCreator : Instruction
    {
        protected Operand contentOp;
        protected bool bequeathNamespacesToChildren = true;
        protected bool preservingTypes = true;
        protected int validationAction;
        protected ParseOptions validationOptions;

        public Expression getContentExpression()
        {
            return contentOp == null ? null : contentOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(contentOp);
        }

        public bool isBequeathNamespacesToChildren()
        {
            return bequeathNamespacesToChildren;
        }

        public bool isPreservingTypes()
        {
            return preservingTypes;
        }

        public int getValidationAction()
        {
            return validationAction;
        }

        public ParseOptions getValidationOptions()
        {
            return validationOptions;
        }

        public override bool mayCreateNewNodes()
        {
            return true;
        }

        public virtual NodeName getElementName(XPathContext context, NodeInfo copiedNode)
        {
            throw needsEngine("ElementCreator.getElementName");
        }

        public virtual string getNewBaseURI(XPathContext context, NodeInfo copiedNode)
        {
            throw needsEngine("ElementCreator.getNewBaseURI");
        }

        public virtual void outputNamespaceNodes(Outputter output, NodeName nameCode, NodeInfo copiedNode)
        {
            throw needsEngine("ElementCreator.outputNamespaceNodes");
        }
    }
}
