/*
 * Collects the character content of a result tree and, when closed, decodes it as base64 and
 * writes the octets out. Document, element, comment and processing-instruction events are dropped,
 * so only text counts. The protected decode step can be overridden to read another text form.
 * BinaryDestination.write sends the octets to the result's byte stream if it has one, and
 * otherwise to the file named by its system id.
 */
using System;
using System.IO;
using System.Text;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Eej.serialize
{
    /// <summary>
    /// The saxon:base64Binary output method: the text content of the result is taken as base64
    /// and the octets it encodes are written to the output byte stream. Markup is ignored;
    /// only character content counts.
    /// </summary>
    public class Base64BinaryEmitter : Emitter
    {
        private readonly StreamResult result;
        private readonly StringBuilder buffer = new StringBuilder();
        /// <summary>
        /// Guards close so that repeated calls decode and write only once.
        /// </summary>
        private bool closed = false;

        public Base64BinaryEmitter(StreamResult result, PipelineConfiguration pipe)
        {
            this.result = result;
            setPipelineConfiguration(pipe);
        }

        public override void startDocument(int properties) { }
        public override void endDocument() { }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties) { }

        public override void endElement() { }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            // Text is only gathered here; invalid base64 is reported at close, not as it arrives.
            buffer.Append(chars.ToString());
        }

        public override void processingInstruction(string name, UnicodeString data, Location locationId, int properties) { }

        public override void comment(UnicodeString content, Location locationId, int properties) { }

        /// <summary>Turns the collected text into octets; whitespace is allowed anywhere.</summary>
        protected virtual byte[] decode(string text)
        {
            try
            {
                // Whitespace between the base64 characters is accepted, and an empty buffer
                // decodes to zero octets, so an empty result writes nothing.
                return Convert.FromBase64String(text);
            }
            catch (FormatException e)
            {
                throw new XPathException("Output of the base64Binary method is not valid base64: " + e.Message, "SXSE0001");
            }
        }

        public override void close()
        {
            if (closed)
            {
                return;
            }
            // Set before decoding, so if decode throws, a later close returns at once instead of
            // failing again.
            closed = true;
            byte[] octets = decode(buffer.ToString());
            buffer.Clear();
            BinaryDestination.write(result, octets);
        }
    }

    /// <summary>
    /// Writes octets to the byte stream of a StreamResult, or to the file named by its system id.
    /// </summary>
    internal static class BinaryDestination
    {
        internal static void write(StreamResult result, byte[] octets)
        {
            Stream stream = result.getOutputStream();
            // A byte stream takes priority over the system id; it is flushed but left open for its
            // owner.
            if (stream != null)
            {
                stream.Write(octets, 0, octets.Length);
                stream.Flush();
                return;
            }
            string systemId = result.getSystemId();
            if (systemId == null)
            {
                throw new XPathException("Binary output methods need a byte stream or a file destination, not a character writer", "SXSE0001");
            }
            string path = systemId;
            // For example, an absolute "file:" URI becomes its local path, while a relative
            // "out.bin" fails TryCreate and is used as a path against the current directory.
            if (Uri.TryCreate(systemId, UriKind.Absolute, out Uri uri))
            {
                if (!uri.IsFile)
                {
                    throw new XPathException("Cannot write binary output to " + systemId + ": only file destinations are supported", "SXSE0001");
                }
                path = uri.LocalPath;
            }
            File.WriteAllBytes(path, octets);
        }
    }
}
