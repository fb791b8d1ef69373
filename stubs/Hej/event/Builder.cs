// Plain stand-in for the core engine's Builder: only the members that src/ calls.
using System;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A receiver that builds a tree from the events it receives; the tree is then found with
    /// <see cref="getCurrentRoot"/>.
    /// </summary>
    public abstract class Builder : Receiver
    {
        protected PipelineConfiguration pipe;
        protected Configuration config;
        protected string systemId;
        protected string baseURI;
        protected NodeInfo currentRoot;
        protected bool lineNumbering = false;
        protected bool started = false;
        protected bool timing = false;

        public Builder(PipelineConfiguration pipe)
        {
            this.pipe = pipe;
            config = pipe == null ? null : pipe.getConfiguration();
        }

        public virtual void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            this.pipe = pipe;
            config = pipe.getConfiguration();
        }

        public virtual PipelineConfiguration getPipelineConfiguration() { return pipe; }
        public virtual Configuration getConfiguration() { return config; }

        public virtual void setSystemId(string systemId) { this.systemId = systemId; }
        public virtual string getSystemId() { return systemId; }
        public virtual void setBaseURI(string baseURI) { this.baseURI = baseURI; }

        public virtual void setLineNumbering(bool lineNumbering) { this.lineNumbering = lineNumbering; }
        public virtual void setTiming(bool on) { timing = on; }

        public virtual void open() { started = true; }
        public abstract void startDocument(int properties);
        public abstract void endDocument();
        public virtual void setUnparsedEntity(string name, string systemID, string publicID) { }
        public abstract void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties);
        public abstract void endElement();
        public abstract void characters(UnicodeString chars, Location locationId, int properties);
        public abstract void processingInstruction(string name, UnicodeString data, Location locationId, int properties);
        public abstract void comment(UnicodeString content, Location locationId, int properties);

        /// <summary>Nodes appended are copied into the tree; other items cannot be added to a tree.</summary>
        public virtual void append(Item item, Location locationId, int properties)
        {
            if (item is NodeInfo node)
            {
                node.copy(this, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, locationId);
            }
            else
            {
                throw new NotSupportedException("Builder.append: only nodes can be added to a tree by this stand-in");
            }
        }

        public virtual void append(Item item)
        {
            append(item, Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }

        public virtual void close() { started = false; }
        public virtual bool usesTypeAnnotations() { return true; }
        public virtual bool handlesAppend() { return false; }

        /// <summary>The root of the tree built (the document node, or the outermost element).</summary>
        public virtual NodeInfo getCurrentRoot() { return currentRoot; }

        /// <summary>Forgets the tree built, so the builder can be used again.</summary>
        public virtual void reset()
        {
            currentRoot = null;
            started = false;
        }
    }
}
