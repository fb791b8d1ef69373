// Plain stand-in for the core engine's xsl:if element class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;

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
