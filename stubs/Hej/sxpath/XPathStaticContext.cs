// Plain stand-in for the core engine's XPathStaticContext interface: only the members that src/ uses.
using Saxon.Hej.expr;

namespace Saxon.Hej.sxpath
{
    /// <summary>The static context of a free-standing XPath expression.</summary>
    public interface XPathStaticContext : StaticContext
    {
        string getStaticBaseURI();
    }
}
