// Plain stand-in for the core engine's LocationCopier: only the members that src/ calls.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Told about each element node as it is copied, and answers the location to report for it:
    /// the element's own line and column, under the system id given here.
    /// </summary>
    public class LocationCopier
    {
        private readonly bool wholeDocument;
        private readonly string systemId;

        public LocationCopier(bool wholeDocument, string systemId)
        {
            this.wholeDocument = wholeDocument;
            this.systemId = systemId;
        }

        /// <summary>Returns the location (a <see cref="Location"/>) to use for the element being copied.</summary>
        public object notifyElementNode(NodeInfo element)
        {
            return new Loc(systemId ?? element.getSystemId(), element.getLineNumber(), element.getColumnNumber());
        }
    }
}
