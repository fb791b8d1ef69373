// Plain stand-in for the core engine's xsl:result-document element class: only the members that src/ uses.

namespace Saxon.Hej.style
{
    /// <summary>The xsl:result-document element of a stylesheet.</summary>
    public class XSLResultDocument : StyleElement
    {
        public override bool isInstruction()
        {
            return true;
        }
    }
}
