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
                parse(ss, receiver);
                return;
            }
            throw new NotSupportedException("Sender.send: a source of type " + (source == null ? "null" : source.GetType().Name)
                                            + " needs the full engine, which this stand-in does not contain");
        }

        private static void parse(StreamSource source, Receiver receiver)
        {
            string systemId = source.getSystemId();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = new XmlUrlResolver();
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
            try
            {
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
