// Plain stand-in for the core engine's xsl:array element class: only the members that src/ uses.

namespace Saxon.Hej.style
{
    /// <summary>The xsl:array element of a stylesheet.</summary>
    public class XSLArray : StyleElement
    {
        public override bool isInstruction()
        {
            return true;
        }
    }
}
