// Plain stand-in for the core engine's SequenceReceiver: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A receiver that can also be sent arbitrary items (not only nodes) through <c>append</c>.
    /// </summary>
    public abstract class SequenceReceiver : Receiver
    {
        protected bool previousAtomic = false;
        protected PipelineConfiguration pipelineConfiguration;
        protected string systemId = null;

        public SequenceReceiver(PipelineConfiguration pipe)
        {
            pipelineConfiguration = pipe;
        }

        public virtual PipelineConfiguration getPipelineConfiguration() { return pipelineConfiguration; }
        public virtual void setPipelineConfiguration(PipelineConfiguration pipelineConfiguration)
        {
            this.pipelineConfiguration = pipelineConfiguration;
        }

        public virtual Configuration getConfiguration() { return pipelineConfiguration.getConfiguration(); }
        public virtual NamePool getNamePool() { return getConfiguration().getNamePool(); }

        public virtual void setSystemId(string systemId) { this.systemId = systemId; }
        public virtual string getSystemId() { return systemId; }

        public virtual void setUnparsedEntity(string name, string systemID, string publicID) { }

        public virtual void open() { previousAtomic = false; }
        public abstract void startDocument(int properties);
        public abstract void endDocument();
        public abstract void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties);
        public abstract void endElement();
        public abstract void characters(UnicodeString chars, Location locationId, int properties);
        public abstract void processingInstruction(string name, UnicodeString data, Location locationId, int properties);
        public abstract void comment(UnicodeString content, Location locationId, int properties);
        public abstract void append(Item item, Location locationId, int properties);
        public abstract void close();

        public virtual void append(Item item)
        {
            append(item, Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }

        public virtual bool usesTypeAnnotations() { return false; }
        /// <summary>
        /// This stub returns false, whereas Saxon's SequenceReceiver returns true, because each of
        /// its subclasses accepts items through append.
        /// </summary>
        public virtual bool handlesAppend() { return false; }
    }
}
