// Plain stand-in for the core engine's recorded receiver events: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A receiver event held in memory so that it can be replayed later.
    /// </summary>
    public abstract class Event
    {
        /// <summary>Sends this event to a receiver.</summary>
        public abstract void replay(Receiver @out);

        /// <summary>A recorded start tag, with its attributes and namespaces.</summary>
        public class StartElement : Event
        {
            private readonly NodeName name;
            private readonly SchemaType type;
            private readonly AttributeMap attributes;
            private readonly NamespaceMap namespaces;
            private readonly Location location;
            private readonly int properties;

            public StartElement(NodeName name, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                Location location, int properties)
            {
                this.name = name;
                this.type = type;
                this.attributes = attributes;
                this.namespaces = namespaces;
                this.location = location;
                this.properties = properties;
            }

            public int getProperties() { return properties; }

            public override void replay(Receiver @out)
            {
                @out.startElement(name, type, attributes, namespaces, location, properties);
            }

            /// <summary>Replays the start tag with different properties.</summary>
            public void replay(Receiver @out, int newProps)
            {
                @out.startElement(name, type, attributes, namespaces, location, newProps);
            }
        }
    }
}
