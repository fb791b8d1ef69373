// Plain stand-in for the core engine's NamespaceMap: a real immutable prefix-to-URI map.
using System.Collections;
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>
    /// An immutable set of in-scope namespace bindings. The xml prefix is always bound implicitly.
    /// "Changing" methods return a new map.
    /// </summary>
    public class NamespaceMap : NamespaceResolver, IEnumerable<NamespaceBinding>
    {
        private const string XML_URI = Saxon.Hej.lib.NamespaceConstant.XML;

        private static readonly NamespaceMap EMPTY_MAP = new NamespaceMap(new SortedDictionary<string, string>(System.StringComparer.Ordinal));

        private readonly SortedDictionary<string, string> bindings;

        private NamespaceMap(SortedDictionary<string, string> bindings)
        {
            this.bindings = bindings;
        }

        public static NamespaceMap emptyMap()
        {
            return EMPTY_MAP;
        }

        public static NamespaceMap of(string prefix, string uri)
        {
            return EMPTY_MAP.put(prefix, uri);
        }

        /// <summary>Copies every prefix of a resolver (including the default namespace) into a map.</summary>
        public static NamespaceMap fromNamespaceResolver(NamespaceResolver resolver)
        {
            if (resolver is NamespaceMap map)
            {
                return map;
            }
            NamespaceMap result = EMPTY_MAP;
            IEnumerator<string> prefixes = resolver.iteratePrefixes();
            while (prefixes.MoveNext())
            {
                string prefix = prefixes.Current;
                if (prefix == "xml")
                {
                    continue;
                }
                string uri = resolver.getURIForPrefix(prefix, true);
                if (uri != null)
                {
                    result = result.put(prefix, uri);
                }
            }
            return result;
        }

        private SortedDictionary<string, string> copy()
        {
            return new SortedDictionary<string, string>(bindings, System.StringComparer.Ordinal);
        }

        /// <summary>A map with the binding added or replaced; binding a prefix to "" removes it.</summary>
        public NamespaceMap put(string prefix, string uri)
        {
            prefix = prefix ?? "";
            uri = uri ?? "";
            // Any binding of the xml prefix is silently ignored here, whatever its URI, and
            // nothing stops another prefix from being bound to the XML namespace; the core
            // engine's NamespaceMap ignores only xml bound to its own namespace and throws in both
            // of those other cases.
            if (prefix == "xml")
            {
                return this;
            }
            if (uri.Length == 0)
            {
                return remove(prefix);
            }
            if (bindings.TryGetValue(prefix, out string existing) && existing == uri)
            {
                return this;
            }
            SortedDictionary<string, string> b = copy();
            b[prefix] = uri;
            return new NamespaceMap(b);
        }

        public NamespaceMap remove(string prefix)
        {
            if (!bindings.ContainsKey(prefix ?? ""))
            {
                return this;
            }
            SortedDictionary<string, string> b = copy();
            b.Remove(prefix ?? "");
            return new NamespaceMap(b);
        }

        /// <summary>The URI bound to the prefix ("" = default namespace), or null.</summary>
        public string getURI(string prefix)
        {
            if (prefix == "xml")
            {
                return XML_URI;
            }
            return bindings.TryGetValue(prefix ?? "", out string uri) ? uri : null;
        }

        public string getURIForPrefix(string prefix, bool useDefault)
        {
            if (prefix.Length == 0 && !useDefault)
            {
                return "";
            }
            string uri = getURI(prefix);
            if (uri == null && prefix.Length == 0)
            {
                return "";
            }
            return uri;
        }

        public IEnumerator<string> iteratePrefixes()
        {
            List<string> prefixes = new List<string>(bindings.Keys);
            prefixes.Add("xml");
            return prefixes.GetEnumerator();
        }

        private NamespaceBinding[] getNamespaceBindings()
        {
            List<NamespaceBinding> result = new List<NamespaceBinding>();
            foreach (KeyValuePair<string, string> e in bindings)
            {
                result.Add(new NamespaceBinding(e.Key, e.Value));
            }
            return result.ToArray();
        }

        public IEnumerator<NamespaceBinding> GetEnumerator()
        {
            return ((IEnumerable<NamespaceBinding>)getNamespaceBindings()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is NamespaceMap other) || other.bindings.Count != bindings.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, string> e in bindings)
            {
                if (!other.bindings.TryGetValue(e.Key, out string v) || v != e.Value)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int h = 0;
            foreach (KeyValuePair<string, string> e in bindings)
            {
                h ^= System.HashCode.Combine(e.Key, e.Value);
            }
            return h;
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (KeyValuePair<string, string> e in bindings)
            {
                sb.Append(e.Key).Append('=').Append(e.Value).Append(' ');
            }
            return sb.ToString().Trim();
        }
    }
}
