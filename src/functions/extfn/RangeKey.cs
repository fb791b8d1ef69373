using System;
using System.Collections.Generic;
using Saxon.Hej.expr.sort;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// The map returned by saxon:key-map: a read-only view of the index of a range key, limited
    /// to the string keys from start to end inclusive (a null bound leaves that side open). Keys
    /// are compared in the order of the sorted index itself (codepoint order). The value for a key
    /// is the nodes having that key value. Adding or removing an entry gives a new ordinary map.
    /// </summary>
    public class RangeKey : MapItem
    {
        private readonly SortedDictionary<AtomicMatchKey, object> index;
        private readonly AtomicMatchKey startKey;
        private readonly AtomicMatchKey endKey;

        public RangeKey(UnicodeString start, UnicodeString end, SortedDictionary<AtomicMatchKey, object> index)
        {
            this.index = index;
            startKey = start == null ? null : new StringValue(start).getXPathMatchKey(null, CalendarValue.MISSING_TIMEZONE);
            endKey = end == null ? null : new StringValue(end).getXPathMatchKey(null, CalendarValue.MISSING_TIMEZONE);
        }

        private bool afterStart(AtomicMatchKey k)
        {
            return startKey == null || index.Comparer.Compare(k, startKey) >= 0;
        }

        private bool beforeEnd(AtomicMatchKey k)
        {
            return endKey == null || index.Comparer.Compare(k, endKey) <= 0;
        }

        /// <summary>The index entries within the range, in key order.</summary>
        private IEnumerable<KeyValuePair<AtomicMatchKey, object>> entries()
        {
            foreach (KeyValuePair<AtomicMatchKey, object> e in index)
            {
                if (!afterStart(e.Key))
                {
                    continue;
                }
                if (!beforeEnd(e.Key))
                {
                    yield break;
                }
                yield return e;
            }
        }

        /// <summary>The atomic value an index key stands for.</summary>
        private static AtomicValue keyValue(AtomicMatchKey k)
        {
            if (k is AtomicValue av)
            {
                return av;
            }
            if (k is UnicodeString us)
            {
                return new StringValue(us);
            }
            throw new NotSupportedException("saxon:key-map: turning an index key back into its value needs the full engine, which this stand-in does not contain");
        }

        /// <summary>The nodes recorded in the index for one key value.</summary>
        private static GroundedValue nodes(object entry)
        {
            switch (entry)
            {
                case GroundedValue g:
                    return g;
                case IList<NodeInfo> list:
                    return SequenceExtent.makeSequenceExtent(list);
                case IEnumerable<Item> items:
                    return SequenceExtent.makeSequenceExtent(new List<Item>(items));
                default:
                    throw new InvalidCastException("Unexpected entry in key index: " + entry);
            }
        }

        private DictionaryMap materialize()
        {
            DictionaryMap map = new DictionaryMap();
            foreach (KeyValuePair<AtomicMatchKey, object> e in entries())
            {
                map.initialPut(keyValue(e.Key), nodes(e.Value));
            }
            return map;
        }

        public override GroundedValue get(AtomicValue key)
        {
            AtomicMatchKey k = key.getXPathMatchKey(null, CalendarValue.MISSING_TIMEZONE);
            if (!afterStart(k) || !beforeEnd(k))
            {
                return null;
            }
            return index.TryGetValue(k, out object entry) ? nodes(entry) : null;
        }

        public override int size()
        {
            int n = 0;
            foreach (KeyValuePair<AtomicMatchKey, object> e in entries())
            {
                n++;
            }
            return n;
        }

        public override bool isEmpty()
        {
            foreach (KeyValuePair<AtomicMatchKey, object> e in entries())
            {
                return false;
            }
            return true;
        }

        public override AtomicIterator keys()
        {
            List<AtomicValue> list = new List<AtomicValue>();
            foreach (KeyValuePair<AtomicMatchKey, object> e in entries())
            {
                list.Add(keyValue(e.Key));
            }
            return new KeyIterator(list);
        }

        public override IEnumerable<Saxon.Hej.ma.map.KeyValuePair> keyValuePairs()
        {
            List<Saxon.Hej.ma.map.KeyValuePair> list = new List<Saxon.Hej.ma.map.KeyValuePair>();
            foreach (KeyValuePair<AtomicMatchKey, object> e in entries())
            {
                list.Add(new Saxon.Hej.ma.map.KeyValuePair(keyValue(e.Key), nodes(e.Value)));
            }
            return list;
        }

        public override MapItem addEntry(AtomicValue key, GroundedValue value)
        {
            return materialize().addEntry(key, value);
        }

        public override MapItem remove(AtomicValue key)
        {
            return materialize().remove(key);
        }

        public override bool conforms(AtomicType keyType, SequenceType valueType, TypeHierarchy th)
        {
            return materialize().conforms(keyType, valueType, th);
        }

        public override MapType getItemType(TypeHierarchy th)
        {
            return materialize().getItemType(th);
        }

        public override UType getKeyUType()
        {
            return materialize().getKeyUType();
        }

        private sealed class KeyIterator : AtomicIterator
        {
            private readonly List<AtomicValue> list;
            private int position;

            public KeyIterator(List<AtomicValue> list)
            {
                this.list = list;
            }

            public AtomicValue next()
            {
                return position < list.Count ? list[position++] : null;
            }
        }
    }
}
