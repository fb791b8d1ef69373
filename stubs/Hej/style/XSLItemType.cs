// Plain stand-in for the core engine's xsl:item-type element class: only the members that src/ uses.
using System;

namespace Saxon.Hej.style
{
    /// <summary>The xsl:item-type element of a stylesheet.</summary>
    public class XSLItemType : StyleElement
    {
        /// <summary>Register the named item type with the principal module.</summary>
        public void indexTypeAlias(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            throw new NotSupportedException("item type alias declaration: needs the full engine, which this stand-in does not contain");
        }
    }
}
