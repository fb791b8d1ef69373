using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Eej.ee.update;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// saxon:rename, within saxon:update: each node chosen by the select attribute gets the name
    /// given by the expression in the to attribute (a QName, or a lexical QName whose prefix is
    /// resolved against the namespaces in scope on this element; no prefix means no namespace).
    /// </summary>
    public class SaxonRename : StyleElement
    {
        private Expression select;
        private Expression to;

        public override bool isInstruction()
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
                    case "to":
                        to = makeExpression(att.getValue(), att);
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
            if (to == null)
            {
                reportAbsence("to");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkEmpty();
            SaxonUpdate.checkWithinUpdate(this, "saxon:rename");
            select = typeCheck("select", select);
            to = typeCheck("to", to);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            return new RenameExpression(select, to, getAllNamespaces(), null, true);
        }
    }
}
