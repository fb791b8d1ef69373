// Plain stand-in for the core engine's OutputterEventBuffer: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// An outputter that records the events it receives in a list, for replay later.
    /// </summary>
    public class OutputterEventBuffer : Outputter
    {
        private IList<OutputterEvent> buffer = new List<OutputterEvent>();

        public void setBuffer(IList<OutputterEvent> buffer) { this.buffer = buffer; }

        public override void startDocument(int properties) { buffer.Add(new OutputterEvent.StartDocument(properties)); }
        public override void endDocument() { buffer.Add(new OutputterEvent.EndDocument()); }

        public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.StartElement(elemName, typeCode, location, properties));
        }

        public override void @namespace(string prefix, string namespaceUri, int properties)
        {
            buffer.Add(new OutputterEvent.Namespace(prefix, namespaceUri, properties));
        }

        public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.Attribute(attName, typeCode, value, location, properties));
        }

        public override void startContent() { buffer.Add(new OutputterEvent.StartContent()); }
        public override void endElement() { buffer.Add(new OutputterEvent.EndElement()); }

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.Text(chars, location, properties));
        }

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.ProcessingInstruction(name, data, location, properties));
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            buffer.Add(new OutputterEvent.Comment(content, location, properties));
        }

        public override void append(Item item, Location locationId, int properties)
        {
            buffer.Add(new OutputterEvent.Append(item, locationId, properties));
        }
    }
}
