/*
 * Counts element depth and, at depth zero, writes a newline before each element start, comment or
 * processing instruction except the first. So a comment, the root element and a trailing
 * instruction come out as comment, newline, root, newline, instruction. Text at depth zero does
 * not count as an outer node.
 */
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.serialize
{
    /// <summary>
    /// Used for canonical output (saxon:canonical="yes") in place of an indenter: nothing inside
    /// the document element is changed, but a newline is written between nodes at the outermost
    /// level (comments and processing instructions before or after the document element).
    /// </summary>
    public class OuterNewlineInserter : ProxyReceiver
    {
        /// <summary>
        /// Number of open elements; zero means outside the document element.
        /// </summary>
        private int level = 0;
        /// <summary>
        /// Cleared in startDocument, so a reused inserter does not begin its next document with a
        /// newline.
        /// </summary>
        private bool outerNodeWritten = false;

        public OuterNewlineInserter(XMLEmitter next) : base(next)
        {
        }

        private void beforeOuterNode(Location location)
        {
            if (level == 0)
            {
                if (outerNodeWritten)
                {
                    // Goes straight to the next receiver, with Loc.NONE standing in when no
                    // location is supplied.
                    nextReceiver.characters(StringView.of("\n"), location ?? Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
                }
                outerNodeWritten = true;
            }
        }

        public override void startDocument(int properties)
        {
            level = 0;
            outerNodeWritten = false;
            base.startDocument(properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            beforeOuterNode(location);
            // Raised after the outer-level check, so the element itself is judged at depth zero
            // and its descendants are not.
            level++;
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            level--;
            base.endElement();
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            beforeOuterNode(locationId);
            base.comment(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            beforeOuterNode(locationId);
            base.processingInstruction(target, data, locationId, properties);
        }
    }
}
