// Plain stand-in for the core engine's Outputter: only the members that src/ calls or overrides.
using System;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A receiver that also accepts the start tag of an element in pieces: startElement, then
    /// attribute and namespace events, then startContent.
    /// </summary>
    public abstract class Outputter : Receiver
    {
        protected PipelineConfiguration pipelineConfiguration;
        protected string systemId = null;

        public virtual void setPipelineConfiguration(PipelineConfiguration pipe) { pipelineConfiguration = pipe; }
        public virtual PipelineConfiguration getPipelineConfiguration() { return pipelineConfiguration; }
        public virtual Configuration getConfiguration() { return pipelineConfiguration.getConfiguration(); }
        public virtual void setSystemId(string systemId) { this.systemId = systemId; }
        public virtual string getSystemId() { return systemId; }

        public virtual void open() { }
        public abstract void startDocument(int properties);
        public abstract void endDocument();
        public virtual void setUnparsedEntity(string name, string systemID, string publicID) { }

        /// <summary>Starts an element whose attributes and namespaces follow as separate events.</summary>
        public abstract void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties);

        /// <summary>Starts an element with all its attributes and namespaces at once.</summary>
        public virtual void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                         Location location, int properties)
        {
            startElement(elemName, type, location, properties);
            foreach (NamespaceBinding ns in namespaces)
            {
                @namespace(ns.getPrefix(), ns.getURI(), properties);
            }
            foreach (AttributeInfo att in attributes)
            {
                attribute(att.getNodeName(), att.getType(), att.getValue(), att.getLocation(), att.getProperties());
            }
            startContent();
        }

        public abstract void @namespace(string prefix, string namespaceUri, int properties);

        public abstract void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties);

        public virtual void startContent() { }
        public abstract void endElement();
        public abstract void characters(UnicodeString chars, Location location, int properties);
        public abstract void processingInstruction(string name, UnicodeString data, Location location, int properties);
        public abstract void comment(UnicodeString content, Location location, int properties);

        public virtual void append(Item item, Location locationId, int properties)
        {
            throw new NotSupportedException("Outputter.append: this outputter does not accept items");
        }

        public virtual void append(Item item)
        {
            append(item, Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }

        /// <summary>
        /// Gets a consumer that writes a string as a text node (or string item) to this outputter.
        /// </summary>
        public virtual UniStringConsumer getStringReceiver(bool asTextNode, Location loc)
        {
            throw new NotSupportedException("Outputter.getStringReceiver: needs the full engine's string consumers, which this stand-in does not contain");
        }

        public virtual void close() { }
        public virtual bool usesTypeAnnotations() { return false; }
        public virtual bool handlesAppend() { return false; }
    }
}
