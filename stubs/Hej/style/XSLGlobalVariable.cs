// Plain stand-in for the core engine's global xsl:variable element class: only the members that src/ uses.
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
    /// <summary>The global xsl:variable element of a stylesheet.</summary>
    public class XSLGlobalVariable : XSLGeneralVariable
    {
        private GlobalVariable compiledVariable;

        /// <summary>The compiled variable, or null before compilation.</summary>
        public GlobalVariable getCompiledVariable()
        {
            return compiledVariable;
        }
    }
}
