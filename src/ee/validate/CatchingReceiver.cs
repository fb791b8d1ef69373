using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
	/// <summary>
	/// Proxy receiver that generates fatal error messages (XmlProcessingException) when upstream
	/// calls log an exception
	/// </summary>

	public class CatchingReceiver : ProxyReceiver
    {

        private readonly ErrorReporter listener;
        /// <summary>
        /// Once set, this is never cleared. After the first failure, every later event on this
        /// receiver is dropped without being passed on or reported.
        /// </summary>
        private bool failed = false;

        /// <summary>
        /// Create an CatchingReceiver
        /// </summary>
        /// <param name="next">The next receiver in the pipeline</param>
        /// <param name="listener">The error listener to which the message is to be reported </param>
        public CatchingReceiver(Receiver next, ErrorReporter listener)
                : base(next)
        {
            this.listener = listener;
        }

        public override void open()
        {
            // Each event method follows the same rule: forward only while no failure has occurred.
            // An XPathException is wrapped, reported to the listener once and never rethrown.
            // Exceptions of other types propagate unchanged.
            if (!failed)
            {
                try
                {
                    base.open();
                }
                catch (XPathException e)
                {
                    // The flag is set before reporting, so a listener that calls back into this
                    // receiver finds it already closed to events.
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }
        }

        /// <summary>
        /// End of event stream
        /// </summary>
        public override void close()
        {
            if (!failed)
            {
                try
                {
                    // If an earlier event failed, close is not forwarded either, so the downstream
                    // receiver is never closed after a failure.
                    base.close();
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }
        }

        /// <summary>
        /// Notify the start of a tree
        /// </summary>
        public override void startDocument(int properties)
        {
            if (!failed)
            {
                try
                {
                    base.startDocument(properties);
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }
        }

        /// <summary>
        /// Notify the end of a tree
        /// </summary>
        public override void endDocument()
        {
            if (!failed)
            {
                try
                {
                    base.endDocument();
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            if (!failed)
            {
                try
                {
                    // If the pipeline fails inside startElement, the matching endElement is later
                    // suppressed too, so downstream stages never see unbalanced events after the
                    // failure point.
                    base.startElement(elemName, type, attributes, namespaces, location, properties);
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }

        }

        /// <summary>
        /// Notify the end of an element
        /// </summary>
        public override void endElement()
        {
            if (!failed)
            {
                try
                {
                    base.endElement();
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }

        }

        /// <summary>
        /// Handle character data
        /// </summary>
        /// <param name="chars">A character sequence containing the character data</param>
        /// <param name="locationId">Location identifier for the location of the characters</param>
        /// <param name="properties">Bit-significant flags for extra information, currently always zero</param>
        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (!failed)
            {
                try
                {
                    base.characters(chars, locationId, properties);
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }
        }

        /// <summary>
        /// Handle a processing instruction
        /// </summary>
        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            if (!failed)
            {
                try
                {
                    base.processingInstruction(target, data, locationId, properties);
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }
        }

        /// <summary>
        /// Handle a comment
        /// </summary>
        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            if (!failed)
            {
                try
                {
                    base.comment(chars, locationId, properties);
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }
        }

        /// <summary>
        /// Notify an arbitrary item (item may be a node or an atomic value)
        /// to the output.
        /// </summary>
        public override void append(Item item, Location locationId, int copyNamespaces)
        {
            if (!failed)
            {
                try
                {
                    base.append(item, locationId, copyNamespaces);
                }
                catch (XPathException e)
                {
                    failed = true;
                    listener.report(new XmlProcessingException(e));
                }
            }
        }
    }

}
