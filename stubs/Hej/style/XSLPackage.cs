// Plain stand-in for the core engine's xsl:package (or xsl:stylesheet) element class: only the members that src/ uses.

namespace Saxon.Hej.style
{
    /// <summary>The xsl:package (or xsl:stylesheet) element of a stylesheet.</summary>
    public class XSLPackage : StyleElement
    {

    }
}
