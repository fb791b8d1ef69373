// Plain stand-in for the core engine's AttributeMap interface: only the members that src/ calls.
using System.Collections;
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>The attributes of an element: an immutable list of AttributeInfo, at most one per name.</summary>
    public interface AttributeMap : IEnumerable<AttributeInfo>
    {
        int size()
        {
            int n = 0;
            foreach (AttributeInfo att in this)
            {
                n++;
            }
            return n;
        }

        AttributeInfo get(string uri, string local)
        {
            foreach (AttributeInfo att in this)
            {
                NodeName n = att.getNodeName();
                if (n.getLocalPart() == local && n.getURI() == uri)
                {
                    return att;
                }
            }
            return null;
        }

        AttributeInfo getByFingerprint(int fingerprint, NamePool namePool)
        {
            foreach (AttributeInfo att in this)
            {
                NodeName n = att.getNodeName();
                if (n.obtainFingerprint(namePool) == fingerprint)
                {
                    return att;
                }
            }
            return null;
        }

        /// <summary>The value of the attribute with this URI and local name, or null.</summary>
        string getValue(string uri, string local)
        {
            return get(uri, local)?.getValue();
        }

        /// <summary>The value of the no-namespace attribute with this local name, or null.</summary>
        string getValue(string local)
        {
            return getValue("", local);
        }

        /// <summary>A map with this attribute added, replacing any of the same name.</summary>
        AttributeMap put(AttributeInfo att)
        {
            List<AttributeInfo> list = new List<AttributeInfo>();
            bool replaced = false;
            foreach (AttributeInfo a in this)
            {
                if (a.getNodeName().Equals(att.getNodeName()))
                {
                    list.Add(att);
                    replaced = true;
                }
                else
                {
                    list.Add(a);
                }
            }
            if (!replaced)
            {
                list.Add(att);
            }
            return new ListAttributeMap(list);
        }

        /// <summary>Builds a map from a list of attributes (the names are assumed distinct).</summary>
        static AttributeMap fromList(IList<AttributeInfo> list)
        {
            return list.Count == 0 ? EmptyAttributeMap.getInstance() : new ListAttributeMap(new List<AttributeInfo>(list));
        }

        /// <summary>An attribute map backed by a list.</summary>
        private sealed class ListAttributeMap : AttributeMap
        {
            private readonly List<AttributeInfo> list;

            public ListAttributeMap(List<AttributeInfo> list)
            {
                this.list = list;
            }

            public IEnumerator<AttributeInfo> GetEnumerator()
            {
                return list.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
