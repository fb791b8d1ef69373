using System;
using System.Xml;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Configuration = Saxon.Hej.Configuration;
using Saxon.Impl.Helpers;

namespace Saxon.Impl.Dom
{

    /// <summary>
    /// Builds an XmlDocument from receiver events. _currentNode is the node that receives each new
    /// child.
    /// </summary>
    public class DomBuilder : Receiver, Result  {

        /// <summary>
        /// The PipelineConfiguration
        /// </summary>

        private PipelineConfiguration pipe;

        /// <summary>
        /// A string giving the systemId of the tree under construction
        /// </summary>

        private string _systemId;

        /// <summary>
        /// The current element node being constructed. Elements are created using DOM method
        /// calls, but they are built recursively: endElement() returns to the parent node.
        /// </summary>

        private XmlNode _currentNode;

        /// <summary>
        /// The Document node representing the DOM tree.
        /// </summary>

        private XmlDocument _document;

        /// <summary>
        /// Set the pipeline configuration
        /// </summary>
        /// <param name="pipe">the pipeline configuration</param>

        public void setPipelineConfiguration(PipelineConfiguration pipe) {
            this.pipe = pipe;
        }

        public PipelineConfiguration getPipelineConfiguration()
        {
            return pipe;
        }

        /// <summary>
        /// Get the Saxon configuration
        /// </summary>
        /// <returns>the Saxon configuration</returns>
        public Configuration getConfiguration() {
            return pipe.getConfiguration();
        }

        /// <summary>
        /// Set the System ID of the tree being built.
        /// </summary>
        /// <param name="systemId">the base URI of the tree to be built</param>

        public void setSystemId(string systemId) {
            _systemId = systemId;
        }

        public string getSystemId()
        {
            return _systemId;
        }

        /// <summary>
        /// Notify the start of the event stream
        /// </summary>

        public void open() {
        }

        /// <summary>
        /// Notify the end of the event stream
        /// </summary>

        public void close() {
        }

            /// <summary>
            /// Append nodes to the DOM tree that have just been notified as a document node 
            /// </summary>
            /// <param name="properties">properties defines attributes of the document node</param>

            public void startDocument(int properties) {
            // A document is created only if none exists yet, so a document set through
            // setAttachmentPoint is kept.
            if (_document == null) {
                _document = new XmlDocument();
                _currentNode = _document;
            }
        }

        /// <summary>
        /// Notify the end of the document
        /// </summary>

        public void endDocument() {
        }

        /// <summary>
        /// Append nodes to the DOM tree when having just been notified of the start of an element node.
        /// </summary>
        /// <param name="elemName">The name of the element.</param>
        /// <param name="type">The type annotation of the element.</param>
        /// <param name="attributes">The attributes of this element</param>
        /// <param name="namespaces">The in-scope namespaces of this element: generally this is all the in-scope
        ///                     namespaces, without relying on inheritance from parent nodes</param>
        /// <param name="location">the location of the element in the source, if known</param>
        /// <param name="properties">Bit-significant flags indicating any special information about the element
        /// @throws XPathException if an error occurs building the tree
        /// </param>
        public void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {

            // Elements can arrive without a startDocument event, so a document is created here as
            // well.
            if (_document == null) {
                _document = new XmlDocument();
                _currentNode = _document;
            }

            String prefix = elemName.getPrefix();
            String localName = elemName.getLocalPart();
            String uri = elemName.getURI();

            try {
                XmlElement elem = _document.CreateElement(prefix, localName, uri);
                // The element is appended before its attributes are added. It then becomes the
                // current node, so later children go inside it until endElement.
                _currentNode.AppendChild(elem);
                _currentNode = elem;

                // Now output all the namespace declarations that are defined on this element
                foreach (NamespaceBinding ns in namespaces) {
                    String pre = ns.getPrefix();
                    String ur = ns.getURI();
                    // Bindings to the XML namespace are never written, because the xml prefix is
                    // always predeclared.
                    if (!ur.Equals(NamespaceConstant.XML)) {
                        if (pre.Length == 0) {
                            elem.SetAttribute("xmlns", ur);
                        } else {
                            // Prefixed declarations are placed in the XMLNS namespace so that the
                            // DOM treats them as namespace declarations.
                            XmlAttribute xa = _document.CreateAttribute("xmlns", pre, NamespaceConstant.XMLNS);
                            xa.InnerText = ur;
                            elem.Attributes.Append(xa);
                        }
                    }

                }

                foreach (AttributeInfo att in attributes) {
                    NodeName nameCode = att.getNodeName();
                    XmlAttribute xa =
                        _document.CreateAttribute(nameCode.getPrefix(), nameCode.getLocalPart(), nameCode.getURI());
                    xa.Value = att.getValue();
                    elem.Attributes.Append(xa);
                }
            } catch (Exception err) {
                // Any DOM error from building this element is rethrown as an XPathException.
                throw new XPathException(err);
            }
        }

        public void endElement() {
            // Normalize merges adjacent text nodes left by separate characters events, and this
            // happens before the current node moves up to the parent.
            _currentNode.Normalize();
            _currentNode = _currentNode.ParentNode;
        }

        public void characters(UnicodeString chars, Location locationId, int properties) {
            try {
                XmlText text = _document.CreateTextNode(chars.ToString());
                _currentNode.AppendChild(text);
            } catch (Exception err) {
                // this happens, for example, if there is whitespace between the newline and
                // the <?xml..?> declaration. So ignore it if all the chars are whitespace
                if (Whitespace.isAllWhite(chars) && _currentNode == _document) {
                    return;
                }

                throw new XPathException(err);
            }
        }

        public void processingInstruction(String target, UnicodeString data, Location locationId, int properties) {
            try {
                XmlProcessingInstruction pi = _document.CreateProcessingInstruction(target, data.ToString());
                _currentNode.AppendChild(pi);
            } catch (Exception err) {
                throw new XPathException(err);
            }
        }

        public void comment(UnicodeString chars, Location locationId, int properties) {
            try {
                XmlComment comment = _document.CreateComment(chars.ToString());
                _currentNode.AppendChild(comment);
            } catch (Exception err) {
                throw new XPathException(err);
            }
        }


        public bool usesTypeAnnotations() {
            return false;
        }


        public void setUnparsedEntity(String name, String systemID, String publicID){}

        /// <summary>
        /// Set "attachment point" - the DOM node to which the nodes constructed by this builder
        /// will be attached. If not set, a new Document node is created.
        /// </summary>
        /// <param name="attachmentPoint">the node to which the constructed nodes will be attached</param>

        public void setAttachmentPoint(XmlNode attachmentPoint) {
            // Nodes are created by the node's owner document, so they can be appended under this
            // attachment point. Call this before the first event.
            _currentNode = attachmentPoint;
            if (attachmentPoint is XmlDocument document) {
                _document = document;
            } else {
                _document = attachmentPoint.OwnerDocument;
            }
        }

        /// <summary>
        /// The Document node representing the XML tree built using this Builder.
        /// </summary>
        /// <returns>the root of the XML tree, as a Document node</returns>

        public XmlDocument getDocumentNode() {
            return _document;
        }

        public void append(Item item, Location locationId, int properties)
        {
            throw new UnsupportedOperationException();
        }

        public void append(Item item)
        {
            // This always ends in UnsupportedOperationException, consistent with handlesAppend
            // returning false.
            append(item, Loc.NONE, ReceiverOption.ALL_NAMESPACES);
        }

        public bool handlesAppend()
        {
            return false;
        }
    }
}
