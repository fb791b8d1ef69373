// Plain stand-in for the core engine's Receiver interface: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Receives a stream of document events (the push interface of an event pipeline).
    /// </summary>
    public interface Receiver
    {
        void setPipelineConfiguration(PipelineConfiguration pipe);
        PipelineConfiguration getPipelineConfiguration();
        void setSystemId(string systemId);
        void open();
        void startDocument(int properties);
        void endDocument();
        void setUnparsedEntity(string name, string systemID, string publicID);
        void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                          Location location, int properties);
        void endElement();
        void characters(UnicodeString chars, Location locationId, int properties);
        void processingInstruction(string name, UnicodeString data, Location locationId, int properties);
        void comment(UnicodeString content, Location locationId, int properties);
        void append(Item item, Location locationId, int properties);
        void close();
        bool usesTypeAnnotations();
        bool handlesAppend();

        /// <summary>Appends an item with no location and no properties.</summary>
        void append(Item item)
        {
            append(item, Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }
    }
}
