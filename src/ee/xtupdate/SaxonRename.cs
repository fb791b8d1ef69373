using Saxon.Hej.expr;
using Saxon.Hej.style;
using Saxon.Eej.ee.update;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// saxon:rename, within saxon:update: each node chosen by the select attribute gets the name
    /// given by the expression in the to attribute (a QName, or a lexical QName whose prefix is
    /// resolved against the namespaces in scope on this element; no prefix means no namespace).
    /// </summary>
    public class SaxonRename : SaxonSelectToElement
    {
        protected override string getInstructionName()
        {
            return "saxon:rename";
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            return new RenameExpression(select, to, getAllNamespaces(), null, true);
        }
    }
}
