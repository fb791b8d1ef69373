// Plain stand-in for the core engine's AttributeLocation: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.tree
{
    /// <summary>
    /// The location of an attribute: the element it belongs to, the attribute name, and the
    /// place in the source where the element was found.
    /// </summary>
    public class AttributeLocation : Location
    {
        private readonly StructuredQName elementName;
        private readonly StructuredQName attributeName;
        private readonly string systemId;
        private readonly string publicId;
        private readonly int lineNumber;
        private readonly int columnNumber;

        public AttributeLocation(NodeInfo element, StructuredQName attributeName)
        {
            elementName = element == null ? null : NameOfNode.makeName(element).getStructuredQName();
            this.attributeName = attributeName;
            if (element != null)
            {
                systemId = element.getSystemId();
                publicId = element.getPublicId();
                lineNumber = element.getLineNumber();
                columnNumber = element.getColumnNumber();
            }
            else
            {
                lineNumber = -1;
                columnNumber = -1;
            }
        }

        public AttributeLocation(StructuredQName elementName, StructuredQName attributeName, Location location)
        {
            this.elementName = elementName;
            this.attributeName = attributeName;
            if (location != null)
            {
                systemId = location.getSystemId();
                publicId = location.getPublicId();
                lineNumber = location.getLineNumber();
                columnNumber = location.getColumnNumber();
            }
            else
            {
                lineNumber = -1;
                columnNumber = -1;
            }
        }

        public string getSystemId() { return systemId; }
        public string getPublicId() { return publicId; }
        public int getLineNumber() { return lineNumber; }
        public int getColumnNumber() { return columnNumber; }
        public Location saveLocation() { return this; }
    }
}
