/*
 * Checks the document's shape as its events pass, then forwards every event unchanged. Element
 * children are counted only at depth zero, and text there is checked for non-whitespace. The
 * counters are reset at each startDocument, so one instance can serve successive documents. Events
 * arriving outside a startDocument/endDocument pair are not checked.
 */
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// The entry stage of a pipeline that validates a whole document: a valid document node must
    /// have exactly one element child and no text children other than whitespace. A breach is a
    /// dynamic error with the error code given (which depends on the host language).
    /// </summary>
    public class DocumentValidator : ProxyReceiver
    {
        private readonly string errorCode;
        private int depth = 0;
        private int elementCount = 0;
        private bool inDocument = false;

        public DocumentValidator(Receiver next, string errorCode) : base(next)
        {
            this.errorCode = errorCode;
        }

        public override void startDocument(int properties)
        {
            inDocument = true;
            depth = 0;
            elementCount = 0;
            nextReceiver.startDocument(properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            // The short-circuit means elementCount grows only for top-level elements of a
            // document. A second top-level element makes it 2 and fails at once.
            if (inDocument && depth == 0 && ++elementCount > 1)
            {
                fail("A valid document must have only one child element", location);
            }
            depth++;
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            depth--;
            nextReceiver.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Whitespace between or around the top-level element passes. Text inside the element
            // (depth above zero) is never checked here.
            if (inDocument && depth == 0 && !Whitespace.isAllWhite(chars))
            {
                fail("A valid document must contain no text outside its element", locationId);
            }
            nextReceiver.characters(chars, locationId, properties);
        }

        public override void endDocument()
        {
            // A document with no element child fails with no location to report.
            if (inDocument && elementCount == 0)
            {
                fail("A valid document must have a child element", null);
            }
            // Cleared so that events after the document ends are not checked against its counters.
            inDocument = false;
            nextReceiver.endDocument();
        }

        private void fail(string message, Location location)
        {
            XPathException err = new XPathException(message);
            err.setErrorCode(errorCode);
            if (location != null)
            {
                err.setLocation(location);
            }
            // The failure is thrown, so the event that caused it is never forwarded.
            throw err;
        }
    }
}
