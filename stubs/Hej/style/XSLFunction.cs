// Plain stand-in for the core engine's xsl:function element class: only the members that src/ uses.

namespace Saxon.Hej.style
{
    /// <summary>The xsl:function element of a stylesheet.</summary>
    public class XSLFunction : StyleElement
    {
    }
}
