// Plain stand-in for the core engine's xsl:if element class: only the members that src/ uses.
using System;
using Saxon.Hej.expr;

namespace Saxon.Hej.style
{
    /// <summary>The xsl:if element of a stylesheet.</summary>
    public class XSLIf : StyleElement
    {
        /// <summary>Read and compile the test attribute of an element.</summary>
        public static Expression prepareTestAttribute(StyleElement se)
        {
            throw new NotSupportedException("compiling a test attribute: needs the full engine, which this stand-in does not contain");
        }

        public override bool isInstruction()
        {
            return true;
        }
    }
}
