/*
 * Runs the abstract action whenever an event or item arrives at the top level, meaning while no
 * document or element started here is still open. Subclasses decide what action and close do, and
 * action may run once for each top-level node or item.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.feed
{
    public abstract class ExistenceFeed : ItemFeed
    {
        /// <summary>
        /// Tracks the nesting depth of open documents and elements. For example, startElement at 0
        /// calls action and sets level to 1, characters inside it at 1 do not call action,
        /// endElement returns level to 0, and a second top-level element calls action again.
        /// </summary>
        private int level;

        public abstract void action();

        public abstract override void close();

        protected internal ExistenceFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context)
        {
        }


        /// <summary>
        /// action runs before level rises, so the start of a top-level node triggers it but its
        /// descendants do not.
        /// </summary>
        public override void startDocument(int properties)
        {
            if (level == 0)
            {
                action();
            }

            level++;
        }

        public override void endDocument()
        {
            level--;
        }

        public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
        {
            if (level == 0)
            {
                action();
            }

            level++;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            if (level == 0)
            {
                action();
            }

            level++;
        }

        /// <summary>
        /// Namespaces, text, comments, attributes and appended items at level 0 call action but
        /// leave level unchanged.
        /// </summary>
        public override void @namespace(string prefix, string namespaceUri, int properties)
        {
            if (level == 0)
            {
                action();
            }
        }

        public override void endElement()
        {
            level--;
        }

        public override void characters(UnicodeString chars, Location location, int properties)
        {
            if (level == 0)
            {
                action();
            }
        }

        public override void comment(UnicodeString content, Location location, int properties)
        {
            if (level == 0)
            {
                action();
            }
        }

        public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties)
        {
            if (level == 0)
            {
                action();
            }
        }

        public override void append(Item item)
        {
            if (level == 0)
            {
                action();
            }
        }
    }
}
