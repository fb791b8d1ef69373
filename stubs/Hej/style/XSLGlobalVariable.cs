// Plain stand-in for the core engine's global xsl:variable element class: only the members that src/ uses.
using Saxon.Hej.expr.instruct;

namespace Saxon.Hej.style
{
    /// <summary>The global xsl:variable element of a stylesheet.</summary>
    public class XSLGlobalVariable : XSLGeneralVariable
    {
        private GlobalVariable compiledVariable;

        /// <summary>The compiled variable, or null before compilation.</summary>
        public GlobalVariable getCompiledVariable()
        {
            return compiledVariable;
        }
    }
}
