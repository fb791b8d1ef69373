// Plain stand-in for the core engine's TeeOutputter: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>Sends every event to two receivers.</summary>
    public class TeeOutputter : SequenceReceiver
    {
        private readonly Receiver seq1;
        private readonly Receiver seq2;

        public TeeOutputter(Receiver seq1, Receiver seq2) : base(seq1.getPipelineConfiguration())
        {
            this.seq1 = seq1;
            this.seq2 = seq2;
        }

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            base.setPipelineConfiguration(pipe);
            seq1.setPipelineConfiguration(pipe);
            seq2.setPipelineConfiguration(pipe);
        }

        public override void setSystemId(string systemId)
        {
            base.setSystemId(systemId);
            seq1.setSystemId(systemId);
            seq2.setSystemId(systemId);
        }

        public override void open() { seq1.open(); seq2.open(); }
        public override void close() { seq1.close(); seq2.close(); }
        public override void startDocument(int properties) { seq1.startDocument(properties); seq2.startDocument(properties); }
        public override void endDocument() { seq1.endDocument(); seq2.endDocument(); }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            seq1.startElement(elemName, type, attributes, namespaces, location, properties);
            seq2.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement() { seq1.endElement(); seq2.endElement(); }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            seq1.characters(chars, locationId, properties);
            seq2.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string name, UnicodeString data, Location locationId, int properties)
        {
            seq1.processingInstruction(name, data, locationId, properties);
            seq2.processingInstruction(name, data, locationId, properties);
        }

        public override void comment(UnicodeString content, Location locationId, int properties)
        {
            seq1.comment(content, locationId, properties);
            seq2.comment(content, locationId, properties);
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            seq1.setUnparsedEntity(name, systemID, publicID);
            seq2.setUnparsedEntity(name, systemID, publicID);
        }

        public override void append(Item item, Location locationId, int properties)
        {
            seq1.append(item, locationId, properties);
            seq2.append(item, locationId, properties);
        }

        public override bool usesTypeAnnotations() { return seq1.usesTypeAnnotations() || seq2.usesTypeAnnotations(); }
    }
}
