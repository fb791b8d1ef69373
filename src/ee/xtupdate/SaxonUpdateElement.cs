using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// Shared part of saxon:update and of the update instructions used within it: each is an
    /// instruction with a required select attribute.
    /// </summary>
    public abstract class SaxonUpdateElement : StyleElement
    {
        protected Expression select;

        public override bool isInstruction()
        {
            return true;
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName attName = att.getNodeName();
                if (attName.getDisplayName() == "select")
                {
                    select = makeExpression(att.getValue(), att);
                }
                else
                {
                    prepareOtherAttribute(att, attName);
                }
            }
            if (select == null)
            {
                reportAbsence("select");
            }
        }

        /// <summary>An attribute other than select; none is allowed unless a subclass takes it.</summary>
        protected virtual void prepareOtherAttribute(AttributeInfo att, NodeName attName)
        {
            checkUnknownAttribute(attName);
        }

        /// <summary>
        /// The checks of an instruction used within saxon:update (named by <paramref name="name"/>):
        /// it must be empty where it has no content, it must stand inside saxon:update, and its
        /// select expression is type-checked.
        /// </summary>
        protected void validateWithinUpdate(string name, bool mustBeEmpty)
        {
            if (mustBeEmpty)
            {
                checkEmpty();
            }
            SaxonUpdate.checkWithinUpdate(this, name);
            select = typeCheck("select", select);
        }

        /// <summary>The compiled content of this element, or the empty sequence where it has none.</summary>
        protected Expression compileContent(Compilation exec, ComponentDeclaration decl)
        {
            Expression content = compileSequenceConstructor(exec, decl, false);
            if (content == null)
            {
                content = Literal.makeEmptySequence();
            }
            return content;
        }
    }
}
