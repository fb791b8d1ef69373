/*
 * Writes Saxon receiver events straight to a .NET XmlWriter: documents, elements, namespace
 * declarations as xmlns attributes, attributes, text, comments and processing instructions. The
 * base receiver is built around a Sink, while the overridden event methods write to the writer
 * directly. Closing the receiver either closes the writer or only flushes it, depending on
 * setCloseAfterUse.
 */
using System;
using System.Xml;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Impl.Helpers {

    public class XmlWriterReceiver : TreeReceiver {
        private readonly XmlWriter writer;
        /// <summary>
        /// True by default, so the writer is closed when this receiver is closed.
        /// </summary>
        private bool closeAfterUse = true;

        public XmlWriterReceiver(XmlWriter writer, PipelineConfiguration pipe) : base(new Sink(pipe)) {
            this.writer = writer;

        }

        /// <summary>
        /// Pass false to keep the writer open for the caller after this receiver closes.
        /// </summary>
        public void setCloseAfterUse(bool close) {
            closeAfterUse = close;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties) {
            writer.WriteString(chars.ToString());
        }

        public override void close() {
            if (closeAfterUse) {
                writer.Close();
            } else {
                // With closeAfterUse false, pending output is flushed but the writer remains
                // usable.
                writer.Flush();
            }
        }

        public override void comment(UnicodeString content, Location locationId, int properties) {
            writer.WriteComment(content.ToString());
        }

        public override void endDocument() {
            writer.WriteEndDocument();
        }

        public override void endElement() {
            writer.WriteEndElement();
        }

        public override void open() {

        }

        public override void processingInstruction(String name, UnicodeString data, Location locationId, int properties) {
            writer.WriteProcessingInstruction(name, data.ToString());
        }

        public override void setUnparsedEntity(String name, String systemID, String publicID) {
        }

        public override void startDocument(int properties) {
            writer.WriteStartDocument();
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Saxon.Hej.s9api.Location location, int properties) {
            writer.WriteStartElement(elemName.getPrefix(), elemName.getLocalPart(), elemName.getURI());

            // Each binding is written as an attribute: an empty prefix gives xmlns="uri" and any
            // other gives xmlns:prefix="uri".
            foreach (var nsb in namespaces) {
                if (nsb.getPrefix().Length == 0) {
                    writer.WriteAttributeString("", "xmlns", null, nsb.getURI());
                } else {
                    writer.WriteAttributeString("xmlns", nsb.getPrefix(), null, nsb.getURI());
                }
            }

            // Attributes are written after the namespace declarations, with their own prefix,
            // local name and namespace URI.
            foreach (var att in attributes) {
                NodeName attName = att.getNodeName();
                writer.WriteAttributeString(attName.getPrefix(), attName.getLocalPart(), attName.getURI(), att.getValue().ToString());
            }
        }

        /// <summary>
        /// Returning false tells the pipeline that type annotations on events are not needed here.
        /// </summary>
        public override bool usesTypeAnnotations() {
            return false;
        }
    }
}
