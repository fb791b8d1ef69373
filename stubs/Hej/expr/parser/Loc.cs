// Plain stand-in for the core engine's Loc class: only the members that src/ uses.
using Saxon.Hej.s9api;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for a plain location: system id, line and column.</summary>
    public class Loc : Location, Saxon.Ejavax.xml.transform.SourceLocator
    {
        /// <summary>The unknown location.</summary>
        public static readonly Loc NONE = new Loc(null, -1, -1);

        private readonly string systemId;
        private readonly int lineNumber;
        private readonly int columnNumber;

        public Loc(string systemId, int lineNumber, int columnNumber)
        {
            this.systemId = systemId;
            this.lineNumber = lineNumber;
            this.columnNumber = columnNumber;
        }

        public string getSystemId()
        {
            return systemId;
        }

        public string getPublicId()
        {
            return null;
        }

        public int getLineNumber()
        {
            return lineNumber;
        }

        public int getColumnNumber()
        {
            return columnNumber;
        }

        public Location saveLocation()
        {
            return this;
        }
    }
}
