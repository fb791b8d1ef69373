// Plain stand-in for the core engine's CommentStripper: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A filter that removes comments and processing instructions, joining the text on either
    /// side of them into one text event.
    /// </summary>
    public class CommentStripper : ProxyReceiver
    {
        /// <summary>
        /// Text is held in the buffer until the next start tag, end tag or end of document, so text
        /// split by a dropped comment or instruction reaches the next receiver as one event, at the
        /// location of its first piece.
        /// </summary>
        private System.Text.StringBuilder buffer = new System.Text.StringBuilder();
        private Location bufferLocation;

        public CommentStripper(Receiver next) : base(next) { }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            flush();
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            flush();
            base.endElement();
        }

        public override void endDocument()
        {
            flush();
            base.endDocument();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (buffer.Length == 0)
            {
                bufferLocation = locationId;
            }
            buffer.Append(chars.ToString());
        }

        public override void comment(UnicodeString chars, Location locationId, int properties) { }
        public override void processingInstruction(string name, UnicodeString data, Location locationId, int properties) { }

        private void flush()
        {
            if (buffer.Length > 0)
            {
                nextReceiver.characters(StringView.of(buffer.ToString()), bufferLocation, ReceiverOption.NONE);
                buffer = new System.Text.StringBuilder();
            }
        }
    }
}
