// Plain stand-in for the core engine's variable/parameter (base of xsl:variable, xsl:param) element class: only the members that src/ uses.

namespace Saxon.Hej.style
{
    /// <summary>The variable/parameter (base of xsl:variable, xsl:param) element of a stylesheet.</summary>
    public abstract class XSLGeneralVariable : StyleElement
    {
        protected SourceBinding sourceBinding;

        protected XSLGeneralVariable()
        {
            sourceBinding = new SourceBinding(this);
        }

        public SourceBinding getSourceBinding()
        {
            return sourceBinding;
        }
    }
}
