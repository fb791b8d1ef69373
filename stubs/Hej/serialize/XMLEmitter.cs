// Plain stand-in for the core engine's XMLEmitter: only the members that src/ calls or overrides. Writes XML text.
using System;
using System.Collections.Generic;
using System.Text;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.serialize
{
    /// <summary>Writes the events it receives as XML markup.</summary>
    public class XMLEmitter : Emitter
    {
        protected bool openStartTag = false;
        protected bool declarationWritten = false;
        protected bool escapeNonAscii = false;
        protected CharacterReferenceGenerator characterReferenceGenerator = HexCharacterReferenceGenerator.THE_INSTANCE;
        protected readonly Stack<string> elementStack = new Stack<string>();
        private readonly Stack<NamespaceMap> namespaceStack = new Stack<NamespaceMap>();
        private Encoding encoding;

        public XMLEmitter() { }

        public virtual void setCharacterReferenceGenerator(CharacterReferenceGenerator generator) { characterReferenceGenerator = generator; }
        public virtual void setEscapeNonAscii(bool escape) { escapeNonAscii = escape; }

        public override void open() { }

        public override void startDocument(int properties) { }

        public override void endDocument() { }

        /// <summary>The XML declaration, unless omit-xml-declaration is yes.</summary>
        protected virtual void writeDeclaration()
        {
            if (declarationWritten)
            {
                return;
            }
            declarationWritten = true;
            if ("yes".Equals(outputProperties.getProperty("omit-xml-declaration")))
            {
                return;
            }
            string version = outputProperties.getProperty("version") ?? "1.0";
            string enc = outputProperties.getProperty("encoding") ?? "UTF-8";
            string standalone = outputProperties.getProperty("standalone");
            StringBuilder sb = new StringBuilder("<?xml version=\"" + version + "\" encoding=\"" + enc + "\"");
            if (standalone != null && standalone != "omit")
            {
                sb.Append(" standalone=\"" + standalone + "\"");
            }
            sb.Append("?>");
            if ("yes".Equals(outputProperties.getProperty("indent")))
            {
                sb.Append('\n');
            }
            writer.write(sb.ToString());
        }

        protected void closeStartTag()
        {
            if (openStartTag)
            {
                writer.write(">");
                openStartTag = false;
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            // This stub writes no DOCTYPE, even when doctype-system is set. Saxon's XML emitter
            // writes one before the first element.
            writeDeclaration();
            closeStartTag();
            previousAtomic = false;
            string name = elemName.getDisplayName();
            writer.write("<" + name);
            NamespaceMap inScope = namespaceStack.Count == 0 ? NamespaceMap.emptyMap() : namespaceStack.Peek();
            NamespaceMap now = namespaces ?? NamespaceMap.emptyMap();
            foreach (NamespaceBinding nb in now)
            {
                if (nb.getPrefix() == "xml")
                {
                    continue;
                }
                if (inScope.getURI(nb.getPrefix()) != nb.getURI())
                {
                    writeNamespace(nb.getPrefix(), nb.getURI());
                }
            }
            foreach (NamespaceBinding nb in inScope)
            {
                if (nb.getPrefix().Length == 0 && now.getURI("") == null)
                {
                    writeNamespace("", "");
                }
            }
            foreach (AttributeInfo att in attributes)
            {
                writer.write(" " + att.getNodeName().getDisplayName() + "=\"");
                if (ReceiverOption.contains(att.getProperties(), ReceiverOption.DISABLE_ESCAPING))
                {
                    writer.write(att.getValue());
                }
                else
                {
                    writeEscape(StringView.of(att.getValue()), true);
                }
                writer.write("\"");
            }
            namespaceStack.Push(now);
            elementStack.Push(name);
            openStartTag = true;
        }

        private void writeNamespace(string prefix, string uri)
        {
            writer.write(prefix.Length == 0 ? " xmlns=\"" : " xmlns:" + prefix + "=\"");
            writeEscape(StringView.of(uri), true);
            writer.write("\"");
        }

        public override void endElement()
        {
            string name = elementStack.Pop();
            namespaceStack.Pop();
            if (openStartTag)
            {
                writer.write(emptyElementTagCloser(name));
                openStartTag = false;
            }
            else
            {
                writer.write("</" + name + ">");
            }
            previousAtomic = false;
        }

        /// <summary>How an element with no content is closed.</summary>
        protected virtual string emptyElementTagCloser(string name) { return "/>"; }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            writeDeclaration();
            closeStartTag();
            if (ReceiverOption.contains(properties, ReceiverOption.DISABLE_ESCAPING))
            {
                writer.write(chars);
            }
            else
            {
                writeEscape(chars, false);
            }
            previousAtomic = false;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            writeDeclaration();
            closeStartTag();
            string d = data.ToString();
            writer.write("<?" + target + (d.Length > 0 ? " " + d : "") + "?>");
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            writeDeclaration();
            closeStartTag();
            writer.write("<!--" + chars.ToString() + "-->");
        }

        /// <summary>
        /// Writes characters with the markup characters escaped (and, in attributes, quotes and
        /// whitespace control characters); characters that the encoding cannot hold are written as
        /// character references.
        /// </summary>
        protected internal virtual void writeEscape(UnicodeString chars, bool inAttribute)
        {
            string s = chars.ToString();
            StringBuilder sb = new StringBuilder(s.Length + 16);
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                switch (ch)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append(inAttribute ? "&quot;" : "\""); break;
                    case '\n': sb.Append(inAttribute ? "&#xA;" : "\n"); break;
                    case '\r': sb.Append("&#xD;"); break;
                    case '\t': sb.Append(inAttribute ? "&#x9;" : "\t"); break;
                    default:
                        if (ch < 32 || (ch >= 127 && ch < 160) || (ch > 127 && (escapeNonAscii || !canEncode(s, i))))
                        {
                            int cp = char.ConvertToUtf32(s, i);
                            if (char.IsHighSurrogate(ch))
                            {
                                i++;
                            }
                            sb.Append(characterReferenceGenerator.makeReference(cp));
                        }
                        else
                        {
                            sb.Append(ch);
                        }
                        break;
                }
            }
            writer.write(sb.ToString());
        }

        private bool canEncode(string s, int i)
        {
            if (encoding == null)
            {
                string name = outputProperties.getProperty("encoding");
                try
                {
                    encoding = name == null ? Encoding.UTF8
                        : Encoding.GetEncoding(name.Trim(), EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
                }
                catch (ArgumentException)
                {
                    // If the platform does not recognize the encoding name, this stub falls back
                    // to UTF-8, so every character counts as encodable. Saxon rejects an
                    // unsupported encoding with SESU0007 instead.
                    encoding = Encoding.UTF8;
                }
            }
            if (encoding is UTF8Encoding || encoding is UnicodeEncoding || encoding is UTF32Encoding)
            {
                return true;
            }
            try
            {
                int len = char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? 2 : 1;
                encoding.GetBytes(s.Substring(i, len));
                return true;
            }
            catch (EncoderFallbackException)
            {
                return false;
            }
        }

        public override void close()
        {
            closeStartTag();
            base.close();
        }
    }
}
