// Plain stand-in for the core engine's xsl:import-schema element class: only the members that src/ uses.
using System;

namespace Saxon.Hej.style
{
    /// <summary>The xsl:import-schema element of a stylesheet.</summary>
    public class XSLImportSchema : StyleElement
    {
        /// <summary>Load the schema named by the element into the configuration.</summary>
        public void readSchema()
        {
            throw new NotSupportedException("schema import: needs the full engine, which this stand-in does not contain");
        }
    }
}
