using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Eej.ee.update;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// saxon:replace, within saxon:update: each node chosen by the select attribute is replaced
    /// by the nodes built by the content of this element (no content deletes the node).
    /// Replacement nodes are copied without type annotations.
    /// </summary>
    public class SaxonReplace : StyleElement
    {
        private Expression select;

        public override bool isInstruction()
        {
            return true;
        }

        protected internal override bool mayContainSequenceConstructor()
        {
            return true;
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName attName = att.getNodeName();
                switch (attName.getDisplayName())
                {
                    case "select":
                        select = makeExpression(att.getValue(), att);
                        break;
                    default:
                        checkUnknownAttribute(attName);
                        break;
                }
            }
            if (select == null)
            {
                reportAbsence("select");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            SaxonUpdate.checkWithinUpdate(this, "saxon:replace");
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Expression content = compileSequenceConstructor(exec, decl, false);
            if (content == null)
            {
                content = Literal.makeEmptySequence();
            }
            return new ReplaceNodeExpression(select, content, Validation.STRIP, true);
        }
    }
}
