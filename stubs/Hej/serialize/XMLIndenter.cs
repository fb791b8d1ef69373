// Plain stand-in for the core engine's XMLIndenter: only the members that src/ calls or overrides.
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// A filter in front of an XML emitter that adds newlines and spaces so that nested elements
    /// start on new lines, indented by their depth. Elements holding non-whitespace text (mixed
    /// content) are left as they are.
    /// </summary>
    public class XMLIndenter : ProxyReceiver
    {
        private int level = 0;
        private bool anythingWritten = false;
        private bool afterStartTag = false;
        private readonly Stack<bool> mixed = new Stack<bool>();
        protected Properties outputProperties = new Properties();

        public XMLIndenter(XMLEmitter next) : base(next) { }

        public virtual void setOutputProperties(Properties props) { outputProperties = props ?? new Properties(); }

        /// <summary>True if a blank line is wanted before this element.</summary>
        protected internal virtual bool isDoubleSpaced(NodeName name) { return false; }

        /// <summary>The number of spaces per level of nesting.</summary>
        protected internal virtual int getIndentation() { return 3; }

        /// <summary>The preferred line length.</summary>
        protected internal virtual int getLineLength() { return 80; }

        private bool inMixedContent() { return mixed.Count > 0 && mixed.Peek(); }

        private void indent(Location loc, bool extraLine)
        {
            if (!anythingWritten || inMixedContent())
            {
                return;
            }
            string s = (extraLine ? "\n\n" : "\n") + new string(' ', level * getIndentation());
            nextReceiver.characters(StringView.of(s), loc ?? Saxon.Hej.expr.parser.Loc.NONE, ReceiverOption.NONE);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            indent(location, isDoubleSpaced(elemName));
            base.startElement(elemName, type, attributes, namespaces, location, properties);
            anythingWritten = true;
            mixed.Push(false);
            level++;
            afterStartTag = true;
        }

        public override void endElement()
        {
            level--;
            bool wasMixed = mixed.Count > 0 && mixed.Pop();
            if (!afterStartTag && !wasMixed)
            {
                indent(null, false);
            }
            base.endElement();
            afterStartTag = false;
        }

        /// <summary>Whitespace-only text outside mixed content is dropped (the indenter supplies its own).</summary>
        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (Whitespace.isAllWhite(chars) && !inMixedContent())
            {
                return;
            }
            if (mixed.Count > 0 && !mixed.Peek())
            {
                mixed.Pop();
                mixed.Push(true);
            }
            base.characters(chars, locationId, properties);
            anythingWritten = true;
            afterStartTag = false;
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            indent(locationId, false);
            base.comment(chars, locationId, properties);
            anythingWritten = true;
            afterStartTag = false;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            indent(locationId, false);
            base.processingInstruction(target, data, locationId, properties);
            anythingWritten = true;
            afterStartTag = false;
        }
    }
}
