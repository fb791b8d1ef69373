// Plain stand-in for the core engine's PathMaintainer: only the members that src/ calls.
using System.Collections.Generic;
using System.Text;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A filter that keeps track of the path from the root to the current element, such as
    /// /a[1]/b[2], so that messages can say where they apply.
    /// </summary>
    public class PathMaintainer : ProxyReceiver
    {
        private readonly List<string> path = new List<string>();
        private readonly List<Dictionary<string, int>> siblingCounters = new List<Dictionary<string, int>>();

        public PathMaintainer(Receiver next) : base(next)
        {
            siblingCounters.Add(new Dictionary<string, int>());
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            base.startElement(elemName, type, attributes, namespaces, location, properties);
            Dictionary<string, int> counters = siblingCounters[siblingCounters.Count - 1];
            string key = elemName.getDisplayName();
            int n;
            counters.TryGetValue(key, out n);
            n++;
            counters[key] = n;
            path.Add(key + "[" + n + "]");
            siblingCounters.Add(new Dictionary<string, int>());
        }

        public override void endElement()
        {
            base.endElement();
            siblingCounters.RemoveAt(siblingCounters.Count - 1);
            path.RemoveAt(path.Count - 1);
        }
    }
}
