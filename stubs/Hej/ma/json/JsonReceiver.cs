// Plain stand-in for the core engine's JsonReceiver: only the members that src/ uses.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.ma.json
{
    /// <summary>
    /// Receives the XML representation of JSON (the map, array, string, number, boolean and null
    /// elements of the functions namespace, as used by fn:xml-to-json) and writes the JSON text to a
    /// string consumer.
    /// </summary>
    public class JsonReceiver : Receiver
    {
        private const string FN = Saxon.Hej.lib.NamespaceConstant.FN;

        private PipelineConfiguration pipe;
        private readonly XPathContext context;
        private readonly UniStringConsumer output;
        private string systemId;
        private bool indenting;

        private sealed class Frame
        {
            public string kind;
            public bool first = true;
            public bool escaped;
            public StringBuilder text;
        }

        private readonly Stack<Frame> stack = new Stack<Frame>();
        private readonly StringBuilder json = new StringBuilder();

        public JsonReceiver(PipelineConfiguration pipe, XPathContext context, UniStringConsumer output)
        {
            this.pipe = pipe;
            this.context = context;
            this.output = output;
        }

        /// <summary>Indentation is optional whitespace in JSON; this receiver writes compact JSON either way.</summary>
        public void setIndenting(bool indenting)
        {
            // The flag is stored but never read. Saxon's JsonReceiver adds newlines and
            // indentation when indenting is set.
            this.indenting = indenting;
        }

        public void setPipelineConfiguration(PipelineConfiguration pipe) => this.pipe = pipe;
        public PipelineConfiguration getPipelineConfiguration() => pipe;
        public void setSystemId(string systemId) => this.systemId = systemId;
        public void open() => json.Clear();
        public void startDocument(int properties) { }
        public void endDocument() { }
        public void setUnparsedEntity(string name, string systemID, string publicID) { }
        public void processingInstruction(string name, UnicodeString data, Location locationId, int properties) { }
        public void comment(UnicodeString content, Location locationId, int properties) { }
        public bool usesTypeAnnotations() => false;
        public bool handlesAppend() => false;

        public void append(Item item, Location locationId, int properties)
        {
            throw new XPathException("xml-to-json: the input must be element nodes, not " + Saxon.Hej.type.Type.displayTypeName(item), "FOJS0006");
        }

        private static XPathException invalid(string message)
        {
            return new XPathException("xml-to-json: " + message, "FOJS0006");
        }

        public void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                 Location location, int properties)
        {
            string local = elemName.getLocalPart();
            if (elemName.getURI() != FN)
            {
                throw invalid("element " + elemName.getDisplayName() + " is not in the functions namespace");
            }
            if (stack.Count > 0)
            {
                Frame parent = stack.Peek();
                if (parent.text != null)
                {
                    throw invalid("element " + local + " appears inside a " + parent.kind + " element");
                }
                if (!parent.first)
                {
                    json.Append(',');
                }
                parent.first = false;
                if (parent.kind == "map")
                {
                    // Keys are not checked for repeats in this stub. For a map with two children
                    // that have the same key, fn:xml-to-json requires error FOJS0006, and Saxon
                    // raises it.
                    string key = attributes.getValue("key");
                    if (key == null)
                    {
                        throw invalid("a child of map has no key attribute");
                    }
                    bool escapedKey = attributes.getValue("escaped-key") == "true" || attributes.getValue("escaped-key") == "1";
                    // An escaped key is copied as it stands. Saxon's JsonReceiver still checks the
                    // key's backslash escapes and raises FOJS0007 for a bad one, which this stub
                    // does not.
                    json.Append('"').Append(escapedKey ? key : escape(key)).Append("\":");
                }
            }
            // Attributes other than key, escaped-key and escaped are neither read nor checked
            // here. fn:xml-to-json treats an unknown attribute with no namespace as FOJS0006.
            Frame frame = new Frame { kind = local };
            switch (local)
            {
                case "map":
                    json.Append('{');
                    break;
                case "array":
                    json.Append('[');
                    break;
                case "string":
                case "number":
                case "boolean":
                case "null":
                    frame.text = new StringBuilder();
                    string esc = attributes.getValue("escaped");
                    frame.escaped = esc == "true" || esc == "1";
                    break;
                default:
                    throw invalid("unknown element " + local);
            }
            stack.Push(frame);
        }

        public void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (stack.Count == 0)
            {
                return;
            }
            Frame f = stack.Peek();
            if (f.text != null)
            {
                f.text.Append(chars.ToString());
            }
            else if (!Whitespace.isAllWhite(chars))
            {
                throw invalid("text appears inside a " + f.kind + " element");
            }
        }

        public void endElement()
        {
            Frame f = stack.Pop();
            switch (f.kind)
            {
                case "map":
                    json.Append('}');
                    break;
                case "array":
                    json.Append(']');
                    break;
                case "string":
                    // Escaped text is appended verbatim, with no check of its escape sequences.
                    // Saxon raises FOJS0007 there for an invalid JSON escape.
                    json.Append('"').Append(f.escaped ? f.text.ToString() : escape(f.text.ToString())).Append('"');
                    break;
                case "number":
                    string n = Whitespace.trim(f.text.ToString());
                    if (!double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) || double.IsInfinity(d) || double.IsNaN(d))
                    {
                        throw invalid("invalid number " + n);
                    }
                    json.Append(n);
                    break;
                case "boolean":
                    string b = Whitespace.trim(f.text.ToString());
                    json.Append(b == "true" || b == "1" ? "true" : b == "false" || b == "0" ? "false" : throw invalid("invalid boolean " + b));
                    break;
                case "null":
                    if (!Whitespace.isAllWhite(f.text.ToString()))
                    {
                        throw invalid("the null element must be empty");
                    }
                    json.Append("null");
                    break;
            }
        }

        /// <summary>Writes the JSON text to the string consumer.</summary>
        public void close()
        {
            if (stack.Count != 0)
            {
                throw invalid("unclosed element");
            }
            output.accept(StringView.of(json.ToString()));
        }

        private static string escape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '/': sb.Append("\\/"); break;
                    default:
                        if (c < 0x20 || (c >= 0x7F && c <= 0x9F))
                        {
                            sb.Append("\\u").Append(((int)c).ToString("X4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
