// Plain stand-in for the core engine's SerializationParamsHandler: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// Reads serialization parameters given as an output:serialization-parameters element, where
    /// each child names a parameter and carries its value in a value attribute.
    /// </summary>
    public class SerializationParamsHandler
    {
        public const string NAMESPACE = "http://www.w3.org/2010/xslt-xquery-serialization";

        private readonly Properties properties = new Properties();
        private CharacterMapIndex characterMaps;

        public SerializationParamsHandler() { }

        /// <summary>Reads the parameters from the element (or from the element child of a document node).</summary>
        public void setSerializationParams(NodeInfo node)
        {
            if (node.getNodeKind() == Type.DOCUMENT)
            {
                AxisIterator top = node.iterateAxis(AxisInfo.CHILD);
                NodeInfo n;
                node = null;
                while ((n = top.next()) != null)
                {
                    if (n.getNodeKind() == Type.ELEMENT)
                    {
                        node = n;
                        break;
                    }
                }
            }
            if (node == null || node.getNodeKind() != Type.ELEMENT || node.getURI() != NAMESPACE
                || node.getLocalPart() != "serialization-parameters")
            {
                throw new XPathException("Serialization parameters must be an output:serialization-parameters element", "SEPM0017");
            }
            AxisIterator kids = node.iterateAxis(AxisInfo.CHILD);
            NodeInfo child;
            HashSet<string> seen = new HashSet<string>();
            while ((child = kids.next()) != null)
            {
                if (child.getNodeKind() != Type.ELEMENT)
                {
                    continue;
                }
                string uri = child.getURI();
                string local = child.getLocalPart();
                string key = uri == NAMESPACE ? local : (uri.Length == 0 ? local : "{" + uri + "}" + local);
                if (!seen.Add(key))
                {
                    throw new XPathException("Duplicate serialization parameter " + key, "SEPM0019");
                }
                if (uri == NAMESPACE && local == "use-character-maps")
                {
                    readCharacterMap(child);
                    continue;
                }
                // The value is stored exactly as written, with no check. Saxon validates the
                // values of the parameters it knows and reports SEPM0016 for a bad one. It also
                // expands QName-valued parameters, such as cdata-section-elements, using the
                // element's namespaces.
                string value = child.getAttributeValue("", "value");
                if (value == null)
                {
                    throw new XPathException("Serialization parameter " + key + " has no value attribute", "SEPM0017");
                }
                properties.setProperty(key, value);
            }
        }

        private void readCharacterMap(NodeInfo element)
        {
            Dictionary<int, string> map = new Dictionary<int, string>();
            AxisIterator kids = element.iterateAxis(AxisInfo.CHILD);
            NodeInfo child;
            while ((child = kids.next()) != null)
            {
                // Only the local name is tested here, so a character-map child in any namespace is
                // accepted. Saxon expects it in the serialization namespace.
                if (child.getNodeKind() == Type.ELEMENT && child.getLocalPart() == "character-map")
                {
                    string c = child.getAttributeValue("", "character");
                    string s = child.getAttributeValue("", "map-string");
                    if (c == null || s == null || c.Length == 0 || char.ConvertToUtf32(c, 0) < 0 || c.Length > (char.IsHighSurrogate(c[0]) ? 2 : 1))
                    {
                        throw new XPathException("Invalid character-map entry in serialization parameters", "SEPM0017");
                    }
                    int cp = char.ConvertToUtf32(c, 0);
                    if (map.ContainsKey(cp))
                    {
                        throw new XPathException("Duplicate character-map entry in serialization parameters", "SEPM0018");
                    }
                    map[cp] = s;
                }
            }
            StructuredQName name = new StructuredQName("output", NAMESPACE, "serialization-parameters");
            characterMaps = new CharacterMapIndex();
            characterMaps.putCharacterMap(name, new CharacterMap(name, map));
            properties.setProperty("use-character-maps", name.getClarkName());
        }

        public SerializationProperties getSerializationProperties()
        {
            return new SerializationProperties(properties, characterMaps);
        }
    }
}
