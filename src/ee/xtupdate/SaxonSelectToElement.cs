using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// Shared part of saxon:change and saxon:rename: an empty instruction within saxon:update with
    /// two required attributes, select (the nodes to change) and to (their new value or name).
    /// </summary>
    public abstract class SaxonSelectToElement : SaxonUpdateElement
    {
        protected Expression to;

        /// <summary>The name of the instruction, as used in error messages.</summary>
        protected abstract string getInstructionName();

        protected internal override void prepareAttributes()
        {
            base.prepareAttributes();
            if (to == null)
            {
                reportAbsence("to");
            }
        }

        protected override void prepareOtherAttribute(AttributeInfo att, NodeName attName)
        {
            if (attName.getDisplayName() == "to")
            {
                to = makeExpression(att.getValue(), att);
            }
            else
            {
                base.prepareOtherAttribute(att, attName);
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            validateWithinUpdate(getInstructionName(), true);
            to = typeCheck("to", to);
        }
    }
}
