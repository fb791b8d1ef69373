// Plain stand-in for the core engine's Stripper: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A filter that removes whitespace-only text from elements whose space-stripping rule says
    /// so, unless xml:space="preserve" is in force.
    /// </summary>
    public class Stripper : ProxyReceiver
    {
        public const int ALWAYS_PRESERVE = 0x01;
        public const int ALWAYS_STRIP = 0x02;

        private readonly SpaceStrippingRule rule;
        private readonly Stack<bool> preserveStack = new Stack<bool>();

        public Stripper(SpaceStrippingRule rule, Receiver next) : base(next)
        {
            this.rule = rule;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            base.startElement(elemName, type, attributes, namespaces, location, properties);
            bool preserve;
            string xmlSpace = null;
            foreach (AttributeInfo att in attributes)
            {
                NodeName an = att.getNodeName();
                if (an.getLocalPart() == "space" && an.getURI() == "http://www.w3.org/XML/1998/namespace")
                {
                    xmlSpace = att.getValue().Trim();
                }
            }
            if (xmlSpace == "preserve")
            {
                preserve = true;
            }
            else if (xmlSpace == "default")
            {
                preserve = false;
            }
            else
            {
                // This stub differs from Saxon's Stripper here: Saxon keeps whitespace below an
                // ancestor's xml:space="preserve" even where the rule says ALWAYS_STRIP, and when
                // the rule gives neither flag it strips instead of inheriting the parent's
                // setting.
                int code = rule.isSpacePreserving(elemName, type);
                if ((code & ALWAYS_PRESERVE) != 0)
                {
                    preserve = true;
                }
                else if ((code & ALWAYS_STRIP) != 0)
                {
                    preserve = false;
                }
                else
                {
                    preserve = preserveStack.Count != 0 && preserveStack.Peek();
                }
            }
            preserveStack.Push(preserve);
        }

        public override void endElement()
        {
            base.endElement();
            if (preserveStack.Count != 0)
            {
                preserveStack.Pop();
            }
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            bool whiteOnly = Whitespace.isAllWhite(chars);
            if (!whiteOnly || preserveStack.Count == 0 || preserveStack.Peek())
            {
                base.characters(chars, locationId, properties);
            }
        }
    }
}
