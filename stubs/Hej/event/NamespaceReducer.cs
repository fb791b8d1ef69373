// Plain stand-in for the core engine's NamespaceReducer: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A filter that makes sure every element carries the namespace bindings its own name and its
    /// attributes' names need. It also answers, as a namespace resolver, for the namespaces in
    /// scope on the element being passed on.
    /// </summary>
    public class NamespaceReducer : ProxyReceiver, NamespaceResolver
    {
        private readonly Stack<NamespaceMap> inScope = new Stack<NamespaceMap>();

        public NamespaceReducer(Receiver next) : base(next) { }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            NamespaceMap ns = namespaces ?? NamespaceMap.emptyMap();
            ns = ensure(ns, elemName.getPrefix(), elemName.getURI());
            foreach (AttributeInfo att in attributes)
            {
                NodeName an = att.getNodeName();
                if (an.getPrefix().Length != 0)
                {
                    ns = ensure(ns, an.getPrefix(), an.getURI());
                }
            }
            inScope.Push(ns);
            base.startElement(elemName, type, attributes, ns, location, properties);
        }

        public override void endElement()
        {
            if (inScope.Count > 0)
            {
                inScope.Pop();
            }
            base.endElement();
        }

        private static NamespaceMap ensure(NamespaceMap ns, string prefix, string uri)
        {
            if (prefix == "xml")
            {
                return ns;
            }
            string existing = ns.getURI(prefix);
            if (existing == uri || (existing == null && uri.Length == 0))
            {
                return ns;
            }
            return ns.put(prefix, uri);
        }

        /// <summary>The URI bound to a prefix on the current element ("" is the default namespace, used only if useDefault).</summary>
        public string getURIForPrefix(string prefix, bool useDefault)
        {
            if (prefix == "xml")
            {
                return "http://www.w3.org/XML/1998/namespace";
            }
            if (prefix.Length == 0 && !useDefault)
            {
                return "";
            }
            if (inScope.Count == 0)
            {
                return prefix.Length == 0 ? "" : null;
            }
            string uri = inScope.Peek().getURI(prefix);
            if (uri == null && prefix.Length == 0)
            {
                return "";
            }
            return uri;
        }

        public IEnumerator<string> iteratePrefixes()
        {
            List<string> prefixes = new List<string>();
            prefixes.Add("xml");
            if (inScope.Count > 0)
            {
                foreach (NamespaceBinding nb in inScope.Peek())
                {
                    prefixes.Add(nb.getPrefix());
                }
            }
            return prefixes.GetEnumerator();
        }
    }
}
