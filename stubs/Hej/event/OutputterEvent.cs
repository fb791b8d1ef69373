// Plain stand-in for the core engine's recorded outputter events: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// An outputter event held in memory so that it can be replayed to an outputter later.
    /// </summary>
    public abstract class OutputterEvent
    {
        /// <summary>Sends this event to an outputter.</summary>
        public abstract void replay(Outputter @out);

        public class StartDocument : OutputterEvent
        {
            private readonly int properties;
            public StartDocument(int properties) { this.properties = properties; }
            public override void replay(Outputter @out) { @out.startDocument(properties); }
        }

        public class EndDocument : OutputterEvent
        {
            public override void replay(Outputter @out) { @out.endDocument(); }
        }

        public class StartElement : OutputterEvent
        {
            private readonly NodeName name;
            private readonly SchemaType type;
            private readonly Location location;
            private readonly int properties;

            public StartElement(NodeName name, SchemaType type, Location location, int properties)
            {
                this.name = name;
                this.type = type;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) { @out.startElement(name, type, location, properties); }
        }

        public class Attribute : OutputterEvent
        {
            private readonly NodeName name;
            private readonly SimpleType type;
            private readonly string value;
            private readonly Location location;
            private readonly int properties;

            public Attribute(NodeName name, SimpleType type, string value, Location location, int properties)
            {
                this.name = name;
                this.type = type;
                this.value = value;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) { @out.attribute(name, type, value, location, properties); }
        }

        public class Namespace : OutputterEvent
        {
            private readonly string prefix;
            private readonly string uri;
            private readonly int properties;

            public Namespace(string prefix, string uri, int properties)
            {
                this.prefix = prefix;
                this.uri = uri;
                this.properties = properties;
            }

            public override void replay(Outputter @out) { @out.@namespace(prefix, uri, properties); }
        }

        public class StartContent : OutputterEvent
        {
            public override void replay(Outputter @out) { @out.startContent(); }
        }

        public class EndElement : OutputterEvent
        {
            public override void replay(Outputter @out) { @out.endElement(); }
        }

        public class Text : OutputterEvent
        {
            private readonly UnicodeString content;
            private readonly Location location;
            private readonly int properties;

            public Text(UnicodeString content, Location location, int properties)
            {
                this.content = content;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) { @out.characters(content, location, properties); }
        }

        public class Comment : OutputterEvent
        {
            private readonly UnicodeString content;
            private readonly Location location;
            private readonly int properties;

            public Comment(UnicodeString content, Location location, int properties)
            {
                this.content = content;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) { @out.comment(content, location, properties); }
        }

        public class ProcessingInstruction : OutputterEvent
        {
            private readonly string target;
            private readonly UnicodeString content;
            private readonly Location location;
            private readonly int properties;

            public ProcessingInstruction(string target, UnicodeString content, Location location, int properties)
            {
                this.target = target;
                this.content = content;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) { @out.processingInstruction(target, content, location, properties); }
        }

        public class Append : OutputterEvent
        {
            private readonly Item item;
            private readonly Location location;
            private readonly int properties;

            public Append(Item item, Location location, int properties)
            {
                this.item = item;
                this.location = location;
                this.properties = properties;
            }

            public override void replay(Outputter @out) { @out.append(item, location, properties); }
        }
    }
}
