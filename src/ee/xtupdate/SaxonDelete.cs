using Saxon.Hej.expr;
using Saxon.Hej.style;
using Saxon.Eej.ee.update;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// saxon:delete, within saxon:update: the nodes chosen by the select attribute are deleted.
    /// </summary>
    public class SaxonDelete : SaxonUpdateElement
    {
        public override void validate(ComponentDeclaration decl)
        {
            validateWithinUpdate("saxon:delete", true);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            return new DeleteExpression(select);
        }
    }
}
