using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Eej.ee.stream.watch;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// The feed of an instruction that constructs a document or element node whose content is
    /// streamed (xsl:document, xsl:element, xsl:copy and the like). When the feed is opened, the
    /// subclass writes the start of the new node (processLeft); the content then arrives as events
    /// and items, which are written to <see cref="next"/> as children of the new node; when the feed
    /// is closed, the subclass writes the end of the node (processRight).
    /// </summary>
    public abstract class ComplexNodeEventFeed : ItemFeed
    {
        /// <summary>
        /// Where the new node is written: an outputter building content over the result feed. A
        /// subclass may put a validator in front of it.
        /// </summary>
        protected internal Outputter next;

        public ComplexNodeEventFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
        {
            next = new ComplexContentOutputter(result);
        }

        /// <summary>Writes the start of the constructed node.</summary>
        protected internal abstract void processLeft(XPathContext context);

        /// <summary>Writes the end of the constructed node.</summary>
        protected internal abstract void processRight(XPathContext context);

        public override void open(Terminator terminator)
        {
            base.open(terminator);
            processLeft(getContext());
        }

        public override void close()
        {
            processRight(getContext());
            next.close();
        }

        public override void startDocument(int properties)
        {
            next.startDocument(properties);
        }

        public override void endDocument()
        {
            next.endDocument();
        }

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

        public override void startContent()
        {
            next.startContent();
        }

        public override void endElement()
        {
            next.endElement();
        }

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

        public override void append(Item item)
        {
            next.append(item);
        }
    }
}
