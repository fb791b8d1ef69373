// Plain stand-in for the core engine's ExpressionPresenter (writer of explain/export output): only the members that src/ uses.
using System;
using System.Collections.Generic;
using System.Xml;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.type;
using Saxon.Ejavax.xml.transform.stream;

namespace Saxon.Hej.trace
{
    /// <summary>
    /// Writes a tree of elements and attributes that describes expressions (for explain and export). The
    /// output goes to a receiver, to a stream or writer, or (by default) to the standard error output.
    /// </summary>
    public class ExpressionPresenter
    {
        /// <summary>Options of an export: the target and the numbering of components and packages.</summary>
        public class ExportOptions
        {
            public string target = "";
            public int targetVersion = 0;
            public StylesheetPackage rootPackage;
            public IDictionary<Component, int> componentMap = new Dictionary<Component, int>();
            public IDictionary<StylesheetPackage, int> packageMap = new Dictionary<StylesheetPackage, int>();
        }

        /// <summary>An element whose start has not been written yet (its attributes may still grow).</summary>
        private sealed class PendingElement
        {
            public string name;
            public readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
            public readonly List<KeyValuePair<string, string>> namespaces = new List<KeyValuePair<string, string>>();
        }

        private Configuration config;
        private Receiver receiver;
        private XmlWriter writer;
        private bool documentStarted;
        private ExportOptions options = new ExportOptions();
        private string defaultNamespace = "";
        private string nextRole;
        private PendingElement pending;
        private int depth;

        public ExpressionPresenter()
        {
        }

        /// <summary>A presenter that writes to the standard error output.</summary>
        public ExpressionPresenter(Configuration config)
        {
            this.config = config;
            writer = XmlWriter.Create(Console.Error, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, CloseOutput = false });
        }

        /// <summary>A presenter that sends events to a receiver.</summary>
        public ExpressionPresenter(Configuration config, Receiver receiver)
        {
            init(config, receiver, false);
        }

        /// <summary>
        /// The checksum argument is ignored here, as it is in the StreamResult overload below. When
        /// it is true, the engine's presenter adds a checksum to what it writes.
        /// </summary>
        public void init(Configuration config, Receiver output, bool checksum)
        {
            this.config = config;
            receiver = output;
            writer = null;
        }

        public void init(Configuration config, StreamResult output, bool checksum)
        {
            this.config = config;
            receiver = null;
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, CloseOutput = false };
            if (output.getWriter() != null)
            {
                writer = XmlWriter.Create(output.getWriter(), settings);
            }
            else if (output.getOutputStream() != null)
            {
                writer = XmlWriter.Create(output.getOutputStream(), settings);
            }
            else
            {
                settings.CloseOutput = true;
                writer = XmlWriter.Create(new Uri(output.getSystemId()).LocalPath, settings);
            }
        }

        public void setOptions(ExportOptions options)
        {
            this.options = options;
        }

        public ExportOptions getOptions()
        {
            return options;
        }

        /// <summary>The namespace of the elements written from now on.</summary>
        public void setDefaultNamespace(string uri)
        {
            defaultNamespace = uri ?? "";
        }

        /// <summary>Declare a namespace on the element being started.</summary>
        public void @namespace(string prefix, string uri)
        {
            if (pending != null)
            {
                pending.namespaces.Add(new KeyValuePair<string, string>(prefix, uri));
            }
        }

        /// <summary>The role of the next child element, written as its "role" attribute.</summary>
        public void setChildRole(string role)
        {
            nextRole = role;
        }

        public int startElement(string name)
        {
            flushPending();
            pending = new PendingElement { name = name };
            if (nextRole != null)
            {
                pending.attributes.Add(new KeyValuePair<string, string>("role", nextRole));
                nextRole = null;
            }
            return depth++;
        }

        /// <summary>
        /// The expression is ignored here. The engine's presenter also writes attributes taken from
        /// it, such as its line number and module.
        /// </summary>
        public int startElement(string name, Expression expr)
        {
            return startElement(name);
        }

        public void startSubsidiaryElement(string name)
        {
            startElement(name);
        }

        public void emitAttribute(string name, string value)
        {
            if (pending != null && value != null)
            {
                pending.attributes.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        public void emitAttribute(string name, StructuredQName value)
        {
            emitAttribute(name, value == null ? null : value.getEQName());
        }

        public int endElement()
        {
            flushPending();
            depth--;
            if (receiver != null)
            {
                receiver.endElement();
            }
            else if (writer != null)
            {
                writer.WriteEndElement();
            }
            return depth;
        }

        public void endSubsidiaryElement()
        {
            endElement();
        }

        /// <summary>Finish the output.</summary>
        public void close()
        {
            flushPending();
            if (receiver != null)
            {
                if (documentStarted)
                {
                    receiver.endDocument();
                }
                receiver.close();
            }
            else if (writer != null)
            {
                writer.Flush();
                writer.Dispose();
                writer = null;
            }
        }

        private void flushPending()
        {
            if (pending == null)
            {
                return;
            }
            PendingElement e = pending;
            pending = null;
            if (receiver != null)
            {
                if (!documentStarted)
                {
                    receiver.open();
                    receiver.startDocument(ReceiverOption.NONE);
                    documentStarted = true;
                }
                List<AttributeInfo> atts = new List<AttributeInfo>();
                foreach (KeyValuePair<string, string> a in e.attributes)
                {
                    atts.Add(new AttributeInfo(new FingerprintedQName("", "", a.Key), BuiltInAtomicType.UNTYPED_ATOMIC, a.Value, Loc.NONE, ReceiverOption.NONE));
                }
                NamespaceMap ns = NamespaceMap.emptyMap();
                if (defaultNamespace.Length != 0)
                {
                    ns = ns.put("", defaultNamespace);
                }
                foreach (KeyValuePair<string, string> n in e.namespaces)
                {
                    ns = ns.put(n.Key, n.Value);
                }
                receiver.startElement(new FingerprintedQName("", defaultNamespace, e.name), Untyped.getInstance(),
                    AttributeMap.fromList(atts), ns, Loc.NONE, ReceiverOption.NONE);
            }
            else if (writer != null)
            {
                writer.WriteStartElement("", e.name, defaultNamespace);
                foreach (KeyValuePair<string, string> n in e.namespaces)
                {
                    writer.WriteAttributeString("xmlns", n.Key, null, n.Value);
                }
                foreach (KeyValuePair<string, string> a in e.attributes)
                {
                    writer.WriteAttributeString(a.Key, a.Value);
                }
            }
        }
    }
}
