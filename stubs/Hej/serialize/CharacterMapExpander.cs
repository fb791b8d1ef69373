// Plain stand-in for the core engine's CharacterMapExpander: only the members that src/ uses.
using System.Collections.Generic;
using System.Text;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// A filter that replaces characters in text and attribute values by the strings a character
    /// map gives for them (the replacement is written without escaping).
    /// </summary>
    public class CharacterMapExpander : ProxyReceiver
    {
        private CharacterMap charMap;

        public CharacterMapExpander(Receiver next) : base(next) { }

        public void setCharacterMap(CharacterMap map) { charMap = map; }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            List<AttributeInfo> atts = new List<AttributeInfo>();
            foreach (AttributeInfo att in attributes)
            {
                atts.Add(att.withValue(map(att.getValue())));
            }
            base.startElement(elemName, type, AttributeMap.fromList(atts), namespaces, location, properties);
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            if (ReceiverOption.contains(properties, ReceiverOption.DISABLE_CHARACTER_MAPS))
            {
                base.characters(chars, locationId, properties);
                return;
            }
            string s = chars.ToString();
            string mapped = map(s);
            if (mapped == s)
            {
                base.characters(chars, locationId, properties);
            }
            else
            {
                // Here the whole mapped text goes out with escaping disabled, so an unmapped < or
                // & in the same text is written unescaped. Saxon's expander can mark only the
                // replacement strings, with null markers, so the rest is still escaped.
                base.characters(StringView.of(mapped), locationId, properties | ReceiverOption.DISABLE_ESCAPING);
            }
        }

        private string map(string s)
        {
            if (charMap == null)
            {
                return s;
            }
            StringBuilder sb = null;
            for (int i = 0; i < s.Length; i++)
            {
                int c = char.ConvertToUtf32(s, i);
                int width = char.IsHighSurrogate(s[i]) ? 2 : 1;
                string rep = charMap.map(c);
                if (rep != null && sb == null)
                {
                    sb = new StringBuilder(s.Substring(0, i));
                }
                if (sb != null)
                {
                    sb.Append(rep ?? s.Substring(i, width));
                }
                i += width - 1;
            }
            return sb == null ? s : sb.ToString();
        }
    }
}
