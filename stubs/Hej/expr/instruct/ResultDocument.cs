// Plain stand-in for the core engine's ResultDocument class: only the members that src/ uses.
using System;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:result-document.</summary>
    public class ResultDocument : Instruction
    {
        /// <summary>Reads serialization parameters from an output element into the properties: needs the full engine.</summary>
        public static void processXslOutputElement(NodeInfo element, Saxon.Ejava.util.Properties props, XPathContext c)
        {
            throw new NotSupportedException("ResultDocument.processXslOutputElement: needs the full engine, which this stand-in does not contain");
        }
    }
}
