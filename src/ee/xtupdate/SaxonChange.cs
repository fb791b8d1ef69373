using Saxon.Hej.expr;
using Saxon.Hej.style;
using Saxon.Eej.ee.update;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// saxon:change, within saxon:update: the value of each node chosen by the select attribute
    /// is replaced by the value of the expression in the to attribute.
    /// </summary>
    public class SaxonChange : SaxonSelectToElement
    {
        protected override string getInstructionName()
        {
            return "saxon:change";
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            return new ReplaceValueExpression(select, to);
        }
    }
}
