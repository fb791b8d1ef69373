// Plain stand-in for the core engine's TreeReceiver: only the members that src/ calls or overrides.
using System;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Passes events on to a receiver that builds or writes a tree, turning items appended into
    /// tree content: nodes are copied, adjacent atomic values become text separated by a space.
    /// </summary>
    public class TreeReceiver : SequenceReceiver
    {
        private Receiver nextReceiver;
        private int level = 0;

        public TreeReceiver(Receiver nextInChain) : base(nextInChain.getPipelineConfiguration())
        {
            nextReceiver = nextInChain;
            previousAtomic = false;
        }

        public override void setSystemId(string systemId)
        {
            if (systemId != null && systemId != this.systemId)
            {
                this.systemId = systemId;
                nextReceiver.setSystemId(systemId);
            }
        }

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            if (pipelineConfiguration != pipe)
            {
                pipelineConfiguration = pipe;
                if (nextReceiver != null)
                {
                    nextReceiver.setPipelineConfiguration(pipe);
                }
            }
        }

        public override void open()
        {
            if (nextReceiver == null)
            {
                throw new InvalidOperationException("TreeReceiver.open(): no underlying receiver provided");
            }
            nextReceiver.open();
            previousAtomic = false;
        }

        public override void close()
        {
            nextReceiver.close();
            previousAtomic = false;
        }

        public override void startDocument(int properties)
        {
            if (level == 0)
            {
                nextReceiver.startDocument(properties);
            }
            level++;
            previousAtomic = false;
        }

        public override void endDocument()
        {
            level--;
            if (level == 0)
            {
                nextReceiver.endDocument();
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            level++;
            previousAtomic = false;
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            nextReceiver.endElement();
            previousAtomic = false;
            level--;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (chars.ToString().Length > 0)
            {
                nextReceiver.characters(chars, locationId, properties);
            }
            previousAtomic = false;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            nextReceiver.processingInstruction(target, data, locationId, properties);
            previousAtomic = false;
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            nextReceiver.comment(chars, locationId, properties);
            previousAtomic = false;
        }

        public override void setUnparsedEntity(string name, string uri, string publicId)
        {
            nextReceiver.setUnparsedEntity(name, uri, publicId);
        }

        /// <summary>Nodes are copied; atomic values become text, a space apart from a preceding one.</summary>
        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (item is NodeInfo node)
            {
                node.copy(this, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, locationId);
                previousAtomic = false;
            }
            else if (item is Saxon.Hej.value.AtomicValue)
            {
                if (previousAtomic)
                {
                    characters(StringView.of(" "), locationId, ReceiverOption.NONE);
                }
                characters(item.getUnicodeStringValue(), locationId, ReceiverOption.NONE);
                previousAtomic = true;
            }
            else if (item != null)
            {
                // This stub throws NotSupportedException for any other item. The library reports
                // such items through XPathException instead.
                throw new NotSupportedException("TreeReceiver.append: a function item, map or array cannot be added to a tree");
            }
        }

        public override bool usesTypeAnnotations() { return nextReceiver.usesTypeAnnotations(); }
    }
}
