// Plain stand-in for the core engine's xsl:array-member element class: only the members that src/ uses.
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
    /// <summary>The xsl:array-member element of a stylesheet.</summary>
    public class XSLArrayMember : StyleElement
    {
        public override bool isInstruction()
        {
            return true;
        }
    }
}
