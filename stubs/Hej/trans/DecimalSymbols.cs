// Plain stand-in for the core engine's DecimalSymbols: only the members that src/ calls.
using System;
using Saxon.Hej.om;
using Saxon.Hej.trace;

namespace Saxon.Hej.trans
{
    /// <summary>The symbols of one decimal format (xsl:decimal-format), used by format-number().</summary>
    public class DecimalSymbols
    {

        /// <summary>Writes the format to an export of the package.</summary>
        public void export(StructuredQName name, ExpressionPresenter presenter)
        {
            throw new NotSupportedException("Exporting a decimal format: needs the full engine, which this stand-in does not contain");
        }
    }
}
