// Plain stand-in for the core engine's xsl:call-template element class: only the members that src/ uses.

namespace Saxon.Hej.style
{
    /// <summary>The xsl:call-template element of a stylesheet.</summary>
    public class XSLCallTemplate : StyleElement
    {
        public override bool isInstruction()
        {
            return true;
        }
    }
}
