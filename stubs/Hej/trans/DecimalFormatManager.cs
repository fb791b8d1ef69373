// Plain stand-in for the core engine's DecimalFormatManager: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.trans
{
    /// <summary>The decimal formats of a package: the default one and the named ones.</summary>
    public class DecimalFormatManager
    {
        private readonly DecimalSymbols defaultDFS = new DecimalSymbols();
        private readonly Dictionary<StructuredQName, DecimalSymbols> formatTable = new Dictionary<StructuredQName, DecimalSymbols>();

        public DecimalSymbols getDefaultDecimalFormat()
        {
            return defaultDFS;
        }

        public DecimalSymbols getNamedDecimalFormat(StructuredQName qName)
        {
            return formatTable.TryGetValue(qName, out DecimalSymbols d) ? d : null;
        }

        public IEnumerable<StructuredQName> getDecimalFormatNames()
        {
            return formatTable.Keys;
        }
    }
}
