// Plain stand-in for the core engine's AttributeSorter: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Hej.serialize
{
    /// <summary>A filter that puts the attributes of each element in order of namespace URI, then local name.</summary>
    public class AttributeSorter : ProxyReceiver
    {
        public AttributeSorter(Receiver next) : base(next) { }

        public virtual void setOutputProperties(Properties props) { }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            List<AttributeInfo> atts = new List<AttributeInfo>();
            foreach (AttributeInfo a in attributes)
            {
                atts.Add(a);
            }
            atts.Sort((a, b) =>
            {
                int c = string.CompareOrdinal(a.getNodeName().getURI(), b.getNodeName().getURI());
                return c != 0 ? c : string.CompareOrdinal(a.getNodeName().getLocalPart(), b.getNodeName().getLocalPart());
            });
            base.startElement(elemName, type, AttributeMap.fromList(atts), namespaces, location, properties);
        }
    }
}
