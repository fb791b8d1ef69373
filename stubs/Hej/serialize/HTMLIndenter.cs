// Plain stand-in for the core engine's HTMLIndenter: only the members that src/ calls.
using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// A filter in front of an HTML emitter that starts block-level elements on new lines,
    /// indented by depth. Inline and formatted elements (such as span or pre) are not touched.
    /// </summary>
    public class HTMLIndenter : ProxyReceiver
    {
        private static readonly HashSet<string> inlineOrFormatted = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "a", "abbr", "acronym", "b", "bdo", "big", "br", "button", "cite", "code", "dfn", "em", "font", "i", "img",
            "input", "kbd", "label", "q", "s", "samp", "select", "small", "span", "strike", "strong", "sub", "sup",
            "textarea", "tt", "u", "var", "pre", "script", "style", "textarea", "title", "option"
        };

        protected readonly string method;
        protected Properties outputProperties = new Properties();
        private int level = 0;
        private int inlineDepth = 0;
        private bool afterTag = false;

        public HTMLIndenter(Receiver next, string method) : base(next)
        {
            this.method = method;
        }

        /// <summary>
        /// The properties are only stored and never read in this stub, so settings such as
        /// suppress-indentation have no effect. Saxon's indenter takes them into account.
        /// </summary>
        public virtual void setOutputProperties(Properties props) { outputProperties = props ?? new Properties(); }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            bool inline = inlineOrFormatted.Contains(elemName.getLocalPart());
            if (!inline && inlineDepth == 0 && afterTag)
            {
                nextReceiver.characters(StringView.of("\n" + new string(' ', level * 3)), location, ReceiverOption.NONE);
            }
            base.startElement(elemName, type, attributes, namespaces, location, properties);
            if (inline || inlineDepth > 0)
            {
                inlineDepth++;
            }
            level++;
            afterTag = true;
        }

        public override void endElement()
        {
            level--;
            if (inlineDepth > 0)
            {
                inlineDepth--;
            }
            base.endElement();
            afterTag = true;
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (chars.ToString().Trim().Length > 0)
            {
                afterTag = false;
            }
            base.characters(chars, locationId, properties);
        }
    }
}
