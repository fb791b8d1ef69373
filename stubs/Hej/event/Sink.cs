// Plain stand-in for the core engine's Sink: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>A receiver that discards every event it is sent.</summary>
    public class Sink : SequenceReceiver
    {
        public Sink(PipelineConfiguration pipe) : base(pipe) { }

        public override void open() { }
        public override void close() { }
        public override void startDocument(int properties) { }
        public override void endDocument() { }
        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties) { }
        public override void endElement() { }
        public override void characters(UnicodeString chars, Location locationId, int properties) { }
        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties) { }
        public override void comment(UnicodeString chars, Location locationId, int properties) { }
        public override void append(Item item, Location locationId, int properties) { }
        public override bool usesTypeAnnotations() { return false; }
    }
}
