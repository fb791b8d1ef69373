// Plain stand-in for the core engine's Sender: only the members that src/ calls. Parsing is handed on to System.Xml.
using System;
using System.IO;
using System.Xml;
using System.Impl.Helpers;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pull;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Sends the content of a source to a receiver as events: a node is copied; a stream source
    /// (file name, URI, byte stream or character reader) is parsed with System.Xml.
    /// </summary>
    public static class Sender
    {
        public static void send(Source source, Receiver receiver, ParseOptions options)
        {
            // Of the parse options, this stub applies only the space-stripping rule here and, for
            // stream sources, the DTD validation mode; Saxon's own Sender also inserts any filters
            // listed in the options.
            if (options != null && options.getSpaceStrippingRule() != null
                && !(options.getSpaceStrippingRule() is NoElementsSpaceStrippingRule))
            {
                receiver = new Stripper(options.getSpaceStrippingRule(), receiver);
            }
            if (source is NodeInfo node)
            {
                receiver.setSystemId(source.getSystemId());
                receiver.open();
                if (node.getNodeKind() != Saxon.Hej.type.Type.DOCUMENT)
                {
                    receiver.startDocument(ReceiverOption.NONE);
                    node.copy(receiver, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, Loc.NONE);
                    receiver.endDocument();
                }
                else
                {
                    node.copy(receiver, CopyOptions.ALL_NAMESPACES | CopyOptions.TYPE_ANNOTATIONS, Loc.NONE);
                }
                receiver.close();
                return;
            }
            if (source is ActiveSource active)
            {
                active.deliver(receiver, options);
                return;
            }
            if (source is StreamSource ss)
            {
                parse(ss, receiver, options);
                return;
            }
            // Saxon's Sender also accepts other source kinds, such as SAX, DOM and event sources,
            // which this stub turns away with this exception.
            throw new NotSupportedException("Sender.send: a source of type " + (source == null ? "null" : source.GetType().Name)
                                            + " needs the full engine, which this stand-in does not contain");
        }

        /// <summary>
        /// Parses the stream, validating it against its DTD when the DTD validation mode of the
        /// options (else of the pipeline) says so: in strict mode the first DTD error ends the
        /// parse, in lax mode it is reported as a warning.
        /// </summary>
        private static void parse(StreamSource source, Receiver receiver, ParseOptions options)
        {
            string systemId = source.getSystemId();
            PipelineConfiguration pipe = receiver.getPipelineConfiguration();
            int dtdValidation = options == null ? Validation.DEFAULT : options.getDTDValidationMode();
            if (dtdValidation == Validation.DEFAULT && pipe != null)
            {
                dtdValidation = pipe.getParseOptions().getDTDValidationMode();
            }
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = new XmlUrlResolver();
            if (dtdValidation == Validation.STRICT || dtdValidation == Validation.LAX)
            {
                settings.ValidationType = ValidationType.DTD;
                settings.ValidationEventHandler += (sender, e) =>
                {
                    if (e.Severity != System.Xml.Schema.XmlSeverityType.Error)
                    {
                        return; // such as a document without a DTD
                    }
                    Location loc = new Loc(e.Exception?.SourceUri ?? systemId, e.Exception?.LineNumber ?? -1, e.Exception?.LinePosition ?? -1);
                    if (dtdValidation == Validation.STRICT)
                    {
                        throw new XPathException("The document is not valid against its DTD, on line " + loc.getLineNumber() +
                                                 " column " + loc.getColumnNumber() + ": " + e.Message, null, loc);
                    }
                    (options?.getErrorReporter() ?? pipe.getErrorReporter() ?? pipe.getConfiguration().makeErrorReporter())
                        .report(new XmlProcessingIncident("DTD validation: " + e.Message, null, loc).asWarning());
                };
            }
            try
            {
                XmlReader reader;
                if (source.getReader() != null)
                {
                    reader = XmlReader.Create(source.getReader(), settings, systemId);
                }
                else if (source.getInputStream() != null)
                {
                    reader = XmlReader.Create(source.getInputStream(), settings, systemId);
                }
                else if (systemId != null)
                {
                    reader = XmlReader.Create(systemId, settings);
                }
                else
                {
                    throw new XPathException("No input supplied: the source has no system id, stream or reader");
                }
                using (reader)
                {
                    pump(reader, systemId, receiver);
                }
            }
            catch (XmlException e)
            {
                throw new XPathException(e.Message, e);
            }
            catch (IOException e)
            {
                throw new XPathException(e.Message, e);
            }
        }

        private static void pump(XmlReader reader, string systemId, Receiver receiver)
        {
            DotNetPullProvider provider = new DotNetPullProvider(reader);
            provider.setBaseURI(systemId);
            PullSource pull = new PullSource(provider);
            pull.setSystemId(systemId);
            pull.deliver(receiver, null);
        }
    }
}
