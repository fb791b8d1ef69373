using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.style;
using Saxon.Eej.ee.update;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// saxon:replace, within saxon:update: each node chosen by the select attribute is replaced
    /// by the nodes built by the content of this element (no content deletes the node).
    /// Replacement nodes are copied without type annotations.
    /// </summary>
    public class SaxonReplace : SaxonUpdateElement
    {
        protected internal override bool mayContainSequenceConstructor()
        {
            return true;
        }

        public override void validate(ComponentDeclaration decl)
        {
            validateWithinUpdate("saxon:replace", false);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            return new ReplaceNodeExpression(select, compileContent(exec, decl), Validation.STRIP, true);
        }
    }
}
