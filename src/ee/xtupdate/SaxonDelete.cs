using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Eej.ee.update;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// saxon:delete, within saxon:update: the nodes chosen by the select attribute are deleted.
    /// </summary>
    public class SaxonDelete : StyleElement
    {
        private Expression select;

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
            checkEmpty();
            SaxonUpdate.checkWithinUpdate(this, "saxon:delete");
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            return new DeleteExpression(select);
        }
    }
}
