// Plain stand-in for the core engine's EmptyAttributeMap: the attribute map with no attributes.
using System.Collections;
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    public sealed class EmptyAttributeMap : AttributeMap
    {
        private static readonly EmptyAttributeMap THE_INSTANCE = new EmptyAttributeMap();

        private EmptyAttributeMap()
        {
        }

        public static EmptyAttributeMap getInstance()
        {
            return THE_INSTANCE;
        }

        public int size()
        {
            return 0;
        }

        public IEnumerator<AttributeInfo> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
