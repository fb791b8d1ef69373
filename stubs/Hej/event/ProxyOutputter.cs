// Plain stand-in for the core engine's ProxyOutputter: only the members that src/ calls or overrides.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// An outputter that passes every event on to the next outputter.
    /// </summary>
    public class ProxyOutputter : Outputter
    {
        private Outputter next;

        public ProxyOutputter(Outputter next)
        {
            this.next = next;
            setPipelineConfiguration(next.getPipelineConfiguration());
            setSystemId(next.getSystemId());
        }

        public virtual Outputter getNextOutputter() { return next; }

        public override void open() { next.open(); }
        public override void startDocument(int properties) { next.startDocument(properties); }
        public override void endDocument() { next.endDocument(); }
        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            next.setUnparsedEntity(name, systemID, publicID);
        }

        public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
        {
            next.startElement(elemName, typeCode, location, properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            next.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void @namespace(string prefix, string namespaceUri, int properties)
        {
            next.@namespace(prefix, namespaceUri, properties);
        }

        public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
        {
            next.attribute(attName, typeCode, value, location, properties);
        }

        public override void startContent() { next.startContent(); }
        public override void endElement() { next.endElement(); }

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            next.characters(chars, location, properties);
        }

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            next.processingInstruction(name, data, location, properties);
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            next.comment(content, location, properties);
        }

        public override void append(Item item, Location locationId, int properties)
        {
            next.append(item, locationId, properties);
        }

        public override void append(Item item) { next.append(item); }

        public override void close() { next.close(); }
        public override bool usesTypeAnnotations() { return next.usesTypeAnnotations(); }
    }
}
