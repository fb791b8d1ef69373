// Plain stand-in for the core engine's ProxyReceiver: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A filter in an event pipeline: every event is passed on unchanged to the next receiver,
    /// unless a subclass overrides it.
    /// </summary>
    public class ProxyReceiver : SequenceReceiver
    {
        protected Receiver nextReceiver;

        public ProxyReceiver(Receiver nextReceiver) : base(nextReceiver.getPipelineConfiguration())
        {
            setUnderlyingReceiver(nextReceiver);
            setPipelineConfiguration(nextReceiver.getPipelineConfiguration());
        }

        public override void setSystemId(string systemId)
        {
            if (systemId != this.systemId)
            {
                this.systemId = systemId;
                nextReceiver.setSystemId(systemId);
            }
        }

        public virtual void setUnderlyingReceiver(Receiver receiver)
        {
            if (receiver != nextReceiver)
            {
                nextReceiver = receiver;
                if (pipelineConfiguration != null)
                {
                    nextReceiver.setPipelineConfiguration(pipelineConfiguration);
                }
            }
        }

        public virtual Receiver getNextReceiver() { return nextReceiver; }

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            if (pipelineConfiguration != pipe)
            {
                pipelineConfiguration = pipe;
                if (nextReceiver.getPipelineConfiguration() != pipe)
                {
                    nextReceiver.setPipelineConfiguration(pipe);
                }
            }
        }

        public override NamePool getNamePool() { return pipelineConfiguration.getConfiguration().getNamePool(); }

        public override void open() { nextReceiver.open(); }
        public override void close() { nextReceiver.close(); }
        public override void startDocument(int properties) { nextReceiver.startDocument(properties); }
        public override void endDocument() { nextReceiver.endDocument(); }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement() { nextReceiver.endElement(); }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            nextReceiver.processingInstruction(target, data, locationId, properties);
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            nextReceiver.comment(chars, locationId, properties);
        }

        public override void setUnparsedEntity(string name, string uri, string publicId)
        {
            nextReceiver.setUnparsedEntity(name, uri, publicId);
        }

        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            nextReceiver.append(item, locationId, copyNamespaces);
        }

        public override bool usesTypeAnnotations() { return nextReceiver.usesTypeAnnotations(); }
        public override bool handlesAppend() { return nextReceiver.handlesAppend(); }
    }
}
