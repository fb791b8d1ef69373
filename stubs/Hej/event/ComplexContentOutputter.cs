// Plain stand-in for the core engine's ComplexContentOutputter: only the members that src/ calls.
using Type = Saxon.Hej.type.Type;
using System.Collections.Generic;
using Saxon.Api;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Turns a stream of outputter events (start tag in pieces, items appended) into plain
    /// receiver events: attributes and namespaces are gathered until the content starts, nodes
    /// appended are copied, and adjacent atomic values are separated by a single space.
    /// </summary>
    public class ComplexContentOutputter : Outputter
    {
        private Receiver nextReceiver;
        /// <summary>
        /// This stub stores the host language but never reads it; the engine's outputter uses it to
        /// choose between XSLT and XQuery error codes.
        /// </summary>
        private HostLanguage hostLanguage = HostLanguage.XSLT;

        private NodeName pendingName;
        private SchemaType pendingType;
        private Location pendingLocation;
        private int pendingProperties;
        private readonly List<AttributeInfo> pendingAttributes = new List<AttributeInfo>();
        private NamespaceMap pendingNamespaces;
        private bool previousAtomic = false;
        private int level = -1;

        public ComplexContentOutputter(Receiver next)
        {
            nextReceiver = next;
            setPipelineConfiguration(next.getPipelineConfiguration());
        }

        public virtual Receiver getReceiver() { return nextReceiver; }

        public virtual void setHostLanguage(HostLanguage language) { hostLanguage = language; }

        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            if (pipelineConfiguration != pipe)
            {
                pipelineConfiguration = pipe;
                if (nextReceiver != null && nextReceiver.getPipelineConfiguration() != pipe)
                {
                    nextReceiver.setPipelineConfiguration(pipe);
                }
            }
        }

        public override void setSystemId(string systemId)
        {
            base.setSystemId(systemId);
            nextReceiver.setSystemId(systemId);
        }

        public override void open()
        {
            nextReceiver.open();
            previousAtomic = false;
        }

        public override void startDocument(int properties)
        {
            level++;
            if (level == 0)
            {
                nextReceiver.startDocument(properties);
            }
            else if (pendingName != null)
            {
                startContent();
            }
            previousAtomic = false;
        }

        public override void endDocument()
        {
            if (level == 0)
            {
                nextReceiver.endDocument();
            }
            previousAtomic = false;
            level--;
        }

        public override void setUnparsedEntity(string name, string systemID, string publicID)
        {
            nextReceiver.setUnparsedEntity(name, systemID, publicID);
        }

        public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
        {
            level++;
            if (pendingName != null)
            {
                startContent();
            }
            pendingName = elemName;
            pendingType = typeCode;
            pendingLocation = location;
            pendingProperties = properties;
            pendingAttributes.Clear();
            pendingNamespaces = NamespaceMap.emptyMap();
            previousAtomic = false;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            level++;
            if (pendingName != null)
            {
                startContent();
            }
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
            previousAtomic = false;
        }

        public override void @namespace(string prefix, string namespaceUri, int properties)
        {
            if (pendingName == null)
            {
                // This stub throws with no error code; the engine's outputter gives a namespace or
                // attribute node that follows content the code XTDE0410 in XSLT or XQTY0024 in
                // XQuery.
                throw new XPathException("Cannot add a namespace node to a tree unless it is within an element start tag");
            }
            pendingNamespaces = pendingNamespaces.put(prefix, namespaceUri);
        }

        public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
        {
            if (pendingName == null)
            {
                throw new XPathException("Cannot add an attribute to a tree unless it is within an element start tag");
            }
            for (int i = 0; i < pendingAttributes.Count; i++)
            {
                if (pendingAttributes[i].getNodeName().Equals(attName))
                {
                    pendingAttributes[i] = new AttributeInfo(attName, typeCode, value, location, properties);
                    return;
                }
            }
            pendingAttributes.Add(new AttributeInfo(attName, typeCode, value, location, properties));
        }

        /// <summary>Sends the gathered start tag on to the next receiver.</summary>
        public override void startContent()
        {
            if (pendingName == null)
            {
                return;
            }
            // This stub passes on the gathered namespaces unchanged; the engine's outputter also
            // adds declarations for the prefixes that the element and attribute names use, and
            // renames prefixes that clash.
            AttributeMap atts = EmptyAttributeMap.getInstance();
            foreach (AttributeInfo att in pendingAttributes)
            {
                atts = atts.put(att);
            }
            NodeName name = pendingName;
            pendingName = null;
            nextReceiver.startElement(name, pendingType, atts, pendingNamespaces, pendingLocation, pendingProperties);
            pendingAttributes.Clear();
            previousAtomic = false;
        }

        public override void endElement()
        {
            if (pendingName != null)
            {
                startContent();
            }
            nextReceiver.endElement();
            previousAtomic = false;
            level--;
        }

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            if (pendingName != null)
            {
                startContent();
            }
            nextReceiver.characters(chars, location, properties);
            previousAtomic = false;
        }

        public override void processingInstruction(string name, UnicodeString data, Location location, int properties)
        {
            if (pendingName != null)
            {
                startContent();
            }
            nextReceiver.processingInstruction(name, data, location, properties);
            previousAtomic = false;
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            if (pendingName != null)
            {
                startContent();
            }
            nextReceiver.comment(content, location, properties);
            previousAtomic = false;
        }

        /// <summary>
        /// Appends an item: nodes are copied (attribute and namespace nodes join the pending start
        /// tag), atomic values become text, separated by a space from a preceding atomic value.
        /// </summary>
        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (item == null)
            {
                return;
            }
            if (item is NodeInfo node)
            {
                int kind = node.getNodeKind();
                if (kind == Type.ATTRIBUTE)
                {
                    attribute(NameOfNode.makeName(node), (SimpleType)node.getSchemaType(), node.getStringValue(), locationId, 0);
                }
                else if (kind == Type.NAMESPACE)
                {
                    @namespace(node.getLocalPart(), node.getStringValue(), 0);
                }
                else if (kind == Type.DOCUMENT && level >= 0)
                {
                    if (pendingName != null)
                    {
                        startContent();
                    }
                    node.copy(new DocumentStripper(this), CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, locationId);
                }
                else
                {
                    if (pendingName != null)
                    {
                        startContent();
                    }
                    node.copy(this, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, locationId);
                }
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
            else
            {
                // Every item that is neither a node nor an atomic value ends here, arrays
                // included; the engine's outputter appends each member of an array in turn instead
                // of failing.
                throw new XPathException("Cannot add a function item or map to a tree", "XTDE0450");
            }
        }

        public override void close()
        {
            nextReceiver.close();
            previousAtomic = false;
        }

        public override bool usesTypeAnnotations() { return nextReceiver.usesTypeAnnotations(); }

        /// <summary>Passes on the content of a document node, leaving out its start and end.</summary>
        private sealed class DocumentStripper : ProxyReceiver
        {
            public DocumentStripper(ComplexContentOutputter owner) : base(owner) { }
            public override void startDocument(int properties) { }
            public override void endDocument() { }
        }
    }
}
