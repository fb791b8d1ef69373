// Plain stand-in for the core engine's AttributeInfo: a plain value class for one attribute (name, type, value, location, properties).
using Saxon.Hej.@event;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>One attribute of an element, as carried by an AttributeMap.</summary>
    public class AttributeInfo
    {
        private readonly NodeName nodeName;
        private readonly SimpleType type;
        private readonly string value;
        private readonly s9api.Location location;
        private readonly int properties;

        public AttributeInfo(NodeName nodeName, SimpleType type, string value, s9api.Location location, int properties)
        {
            this.nodeName = nodeName;
            this.type = type;
            this.value = value;
            this.location = location;
            this.properties = properties;
        }

        public NodeName getNodeName()
        {
            return nodeName;
        }

        public SimpleType getType()
        {
            return type;
        }

        public string getValue()
        {
            return value;
        }

        public s9api.Location getLocation()
        {
            return location;
        }

        public int getProperties()
        {
            return properties;
        }

        public AttributeInfo withValue(string newValue)
        {
            return new AttributeInfo(nodeName, type, newValue, location, properties);
        }

        public override string ToString()
        {
            return nodeName.getDisplayName() + "=\"" + value + "\"";
        }
    }
}
