// Plain stand-in for the core engine's PathMaintainer: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A filter that keeps track of the path from the root to the current element, such as
    /// /a[1]/b[2], so that messages can say where they apply. The element is on the path while the
    /// stages after this one handle its start and end.
    /// </summary>
    public class PathMaintainer : ProxyReceiver
    {
        private readonly List<AbsolutePath.PathElement> path = new List<AbsolutePath.PathElement>();
        private readonly List<Dictionary<StructuredQName, int>> siblingCounters = new List<Dictionary<StructuredQName, int>>();

        public PathMaintainer(Receiver next) : base(next)
        {
            siblingCounters.Add(new Dictionary<StructuredQName, int>());
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            Dictionary<StructuredQName, int> counters = siblingCounters[siblingCounters.Count - 1];
            StructuredQName key = new StructuredQName(elemName.getPrefix(), elemName.getURI(), elemName.getLocalPart());
            int n;
            counters.TryGetValue(key, out n);
            n++;
            counters[key] = n;
            path.Add(new AbsolutePath.PathElement(Type.ELEMENT, key, n));
            siblingCounters.Add(new Dictionary<StructuredQName, int>());
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            base.endElement();
            siblingCounters.RemoveAt(siblingCounters.Count - 1);
            path.RemoveAt(path.Count - 1);
        }

        /// <summary>The path from the root to the current element.</summary>
        public AbsolutePath getAbsolutePath()
        {
            return new AbsolutePath(path);
        }
    }
}
