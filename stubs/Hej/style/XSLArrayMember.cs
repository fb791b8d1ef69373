// Plain stand-in for the core engine's xsl:array-member element class: only the members that src/ uses.

namespace Saxon.Hej.style
{
    /// <summary>The xsl:array-member element of a stylesheet.</summary>
    public class XSLArrayMember : StyleElement
    {
        public override bool isInstruction()
        {
            return true;
        }
    }
}
