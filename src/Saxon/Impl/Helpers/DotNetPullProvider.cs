/*
 * Converts the nodes of a .NET XmlReader into the engine's pull events, one per call to next().
 * The first call gives START_DOCUMENT without reading. Each later call reads until it reaches a
 * node that gives an event, and stores that node's name, attributes, namespaces or text in fields
 * that the getters return. An empty element gets its END_ELEMENT on the following call through a
 * pending flag. Once the reader is exhausted there is one END_DOCUMENT, and END_OF_INPUT after
 * that. A document type declaration gives no event, but its unparsed entities are collected for
 * getUnparsedEntities().
 */
using System.Collections.Generic;
using System.Xml;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pull;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace System.Impl.Helpers {
    /// <summary>
    /// A pull provider that reads XML through a .NET XmlReader: it turns the reader's nodes into
    /// the engine's pull events (start and end of document and elements, text, comments and
    /// processing instructions), with the attributes and namespace declarations of each element.
    /// Unless fragments are accepted, the input must be a document: one element at the top level
    /// and no text there other than whitespace.
    /// </summary>
    public class DotNetPullProvider : PullProvider {
        private readonly XmlReader reader;
        private PipelineConfiguration pipe;
        private string baseURI;
        private PullEvent currentEvent = PullEvent.START_DOCUMENT;
        private bool started = false;
        private bool pendingEndElement = false;
        private bool endDocumentSent = false;
        /// <summary>
        /// Number of elements now open. Zero means the reader is at the top level, where the
        /// fragment checks apply.
        /// </summary>
        private int depth = 0;
        /// <summary>
        /// Elements seen at depth zero. Reaching two is an error unless AcceptFragment is set.
        /// </summary>
        private int topLevelElements = 0;
        private NodeName nodeName;
        private AttributeMap attributes = EmptyAttributeMap.getInstance();
        private NamespaceBinding[] namespaces = new NamespaceBinding[0];
        private UnicodeString stringValue;
        private readonly List<UnparsedEntity> unparsedEntities = new List<UnparsedEntity>();

        public DotNetPullProvider(XmlReader reader) {
            this.reader = reader;
        }

        /// <summary>Whether the input may be a fragment: several elements or text at the top level.</summary>
        public bool AcceptFragment { get; set; }

        /// <summary>Set the base URI of the input, used as the system identifier of locations.</summary>
        public void setBaseURI(string baseURI) {
            this.baseURI = baseURI;
        }

        public void setPipelineConfiguration(PipelineConfiguration pipe) {
            this.pipe = pipe;
        }

        public PipelineConfiguration getPipelineConfiguration() {
            return pipe;
        }

        public PullEvent next() {
            if (!started) {
                started = true;
                currentEvent = PullEvent.START_DOCUMENT;
                return currentEvent;
            }
            if (pendingEndElement) {
                // An empty element (<a/>) gives its end event right after its start.
                pendingEndElement = false;
                // The start event already raised depth, so it is lowered here just as in the
                // EndElement branch.
                depth--;
                currentEvent = PullEvent.END_ELEMENT;
                return currentEvent;
            }
            // After END_DOCUMENT, every later call returns END_OF_INPUT without touching the
            // reader again.
            if (endDocumentSent) {
                currentEvent = PullEvent.END_OF_INPUT;
                return currentEvent;
            }
            while (true) {
                bool more;
                try {
                    // Parse errors from the reader are rethrown as XPathException, with the
                    // original kept as the inner exception.
                    more = reader.Read();
                } catch (XmlException e) {
                    throw new XPathException(e.Message, e);
                }
                if (!more) {
                    endDocumentSent = true;
                    currentEvent = PullEvent.END_DOCUMENT;
                    return currentEvent;
                }
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        // The count rises only at depth zero, because of short-circuit evaluation.
                        // With input "<a/><b/>", b makes the count 2 and throws unless fragments
                        // are accepted.
                        if (depth == 0 && ++topLevelElements > 1 && !AcceptFragment) {
                            throw new XPathException("The input has more than one element at the top level");
                        }
                        readElement();
                        // readElement returns the reader to the element node, so this tests the
                        // element itself. The reader gives no EndElement node for <a/>, so the
                        // flag makes the next call produce it.
                        if (reader.IsEmptyElement) {
                            pendingEndElement = true;
                        }
                        depth++;
                        currentEvent = PullEvent.START_ELEMENT;
                        return currentEvent;
                    case XmlNodeType.EndElement:
                        depth--;
                        currentEvent = PullEvent.END_ELEMENT;
                        return currentEvent;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        // In document mode, whitespace at the top level is skipped with no event,
                        // while real text or CDATA there is an error. Inside elements, whitespace
                        // nodes become TEXT events too.
                        if (depth == 0 && !AcceptFragment) {
                            if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA) {
                                throw new XPathException("The input has text outside the document element");
                            }
                            continue;
                        }
                        stringValue = StringView.of(reader.Value);
                        currentEvent = PullEvent.TEXT;
                        return currentEvent;
                    case XmlNodeType.Comment:
                        stringValue = StringView.of(reader.Value);
                        currentEvent = PullEvent.COMMENT;
                        return currentEvent;
                    case XmlNodeType.ProcessingInstruction:
                        // The processing instruction's target becomes a no-namespace name, and its
                        // data becomes the string value.
                        nodeName = new NoNamespaceName(reader.Name);
                        stringValue = StringView.of(reader.Value);
                        currentEvent = PullEvent.PROCESSING_INSTRUCTION;
                        return currentEvent;
                    case XmlNodeType.DocumentType:
                        // The declaration gives no event; only its unparsed entities are kept.
                        readUnparsedEntities();
                        continue;
                    default:
                        // The XML declaration and entity boundaries give no event.
                        continue;
                }
            }
        }

        /// <summary>Take the name, attributes and namespace declarations of the element at the reader.</summary>
        private void readElement() {
            // Attributes and namespaces are gathered into new lists and replace those of the
            // previous element.
            nodeName = new FingerprintedQName(reader.Prefix, reader.NamespaceURI, reader.LocalName);
            var atts = new List<AttributeInfo>();
            var nsList = new List<NamespaceBinding>();
            Location loc = getSourceLocator();
            if (reader.MoveToFirstAttribute()) {
                do {
                    // Namespace declarations are recognised by the reserved xmlns namespace. For
                    // xmlns:x="u" the local name x is the prefix; a plain xmlns attribute binds
                    // the default prefix "".
                    if (reader.NamespaceURI == "http://www.w3.org/2000/xmlns/") {
                        string prefix = reader.Prefix == "xmlns" ? reader.LocalName : "";
                        nsList.Add(new NamespaceBinding(prefix, reader.Value));
                    } else {
                        NodeName attName = reader.NamespaceURI.Length == 0
                            ? (NodeName)new NoNamespaceName(reader.LocalName)
                            : new FingerprintedQName(reader.Prefix, reader.NamespaceURI, reader.LocalName);
                        // Attributes are untyped, and all of them carry the element's location.
                        atts.Add(new AttributeInfo(attName, BuiltInAtomicType.UNTYPED_ATOMIC, reader.Value, loc, 0));
                    }
                } while (reader.MoveToNextAttribute());
                // This moves the reader back from the last attribute to the element, which next()
                // needs before it checks IsEmptyElement and reads on.
                reader.MoveToElement();
            }
            // With no attributes, the shared empty map is used.
            attributes = atts.Count == 0 ? EmptyAttributeMap.getInstance() : SequenceTool.attributeMapFromList(atts);
            namespaces = nsList.ToArray();
        }

        /// <summary>
        /// Take the unparsed entities (those with a notation) that the document type declaration at
        /// the reader declares, in its internal subset or its external one.
        /// </summary>
        private void readUnparsedEntities() {
            // The resolver allows an external subset named by a system identifier to be loaded
            // when the document type is built.
            var doc = new XmlDocument { XmlResolver = new XmlUrlResolver() };
            // The reader's own base URI wins; the one given to setBaseURI is the fallback when the
            // reader has none.
            string baseUri = string.IsNullOrEmpty(reader.BaseURI) ? baseURI : reader.BaseURI;
            // On a DocumentType node, XmlReader exposes the system and public identifiers as the
            // attributes SYSTEM and PUBLIC, and the internal subset as Value.
            string dtdUri = reader.GetAttribute("SYSTEM");
            if (!string.IsNullOrEmpty(dtdUri) && baseUri != null) {
                dtdUri = new Uri(new Uri(baseUri), dtdUri).ToString();
            }
            XmlDocumentType doctype = doc.CreateDocumentType(reader.Name, reader.GetAttribute("PUBLIC"), dtdUri, reader.Value);
            foreach (XmlEntity entity in doctype.Entities) {
                // Only entities with a notation are unparsed; parsed entities are skipped.
                if (entity.NotationName != null) {
                    string uri = entity.SystemId;
                    if (uri != null && baseUri != null) {
                        uri = new Uri(new Uri(baseUri), uri).ToString();
                    }
                    unparsedEntities.Add(new UnparsedEntity(entity.Name, uri, entity.PublicId));
                }
            }
        }

        /// <summary>
        /// The list keeps growing as declarations are read and is returned as it stands, not
        /// copied.
        /// </summary>
        public IList<UnparsedEntity> getUnparsedEntities() {
            return unparsedEntities;
        }

        public AttributeMap getAttributes() {
            return attributes;
        }

        public NamespaceBinding[] getNamespaceDeclarations() {
            return namespaces;
        }

        public NodeName getNodeName() {
            return nodeName;
        }

        public UnicodeString getStringValue() {
            return stringValue;
        }

        public Location getSourceLocator() {
            // The system identifier follows the same rule as in readUnparsedEntities. Line and
            // column are -1 when the reader gives no line information.
            string systemId = string.IsNullOrEmpty(reader.BaseURI) ? baseURI : reader.BaseURI;
            if (reader is IXmlLineInfo info && info.HasLineInfo()) {
                return new Loc(systemId, info.LineNumber, info.LinePosition);
            }
            return new Loc(systemId, -1, -1);
        }

        public void close() {
            // Closing the provider also closes the underlying reader.
            reader.Close();
        }
    }
}
