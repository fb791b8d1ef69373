// Plain stand-in for the core engine's SerializationProperties: only the members that src/ calls.
using System;
using Saxon.Ejava.util;
using Saxon.Hej.@event;

namespace Saxon.Hej.serialize
{
    /// <summary>The serialization parameters (output properties) and character maps for one output.</summary>
    public class SerializationProperties
    {
        private readonly Properties properties;
        private readonly CharacterMapIndex charMapIndex;

        public SerializationProperties()
        {
            properties = new Properties();
        }

        public SerializationProperties(Properties props)
        {
            properties = props ?? new Properties();
        }

        public SerializationProperties(Properties props, CharacterMapIndex charMapIndex)
        {
            properties = props ?? new Properties();
            this.charMapIndex = charMapIndex;
        }

        public Properties getProperties() { return properties; }
        public string getProperty(string name) { return properties.getProperty(name); }
        public void setProperty(string name, string value) { properties.setProperty(name, value); }
        public CharacterMapIndex getCharacterMapIndex() { return charMapIndex; }

        /// <summary>
        /// Puts a filter in front of the receiver that turns a raw sequence into a document,
        /// separating adjacent atomic values with a space.
        /// </summary>
        public Receiver makeSequenceNormalizer(Receiver next)
        {
            string sep = getProperty("item-separator");
            if (sep != null && sep != " ")
            {
                throw new NotSupportedException("item-separator other than a single space: needs the full engine, which this stand-in does not contain");
            }
            return new SequenceNormalizerWithSpaceSeparator(next);
        }
    }
}
