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
    /// to the string keys from start to end inclusive (a null bound leaves that side open). The
    /// index maps the match keys of the string key values (as StringValue.getXPathMatchKey makes
    /// them under the codepoint collation, which KeyMap requires) to the nodes having that value,
    /// in the order of the index's own comparer. Adding or removing an entry gives a new ordinary
    /// map.
    /// </summary>
    public class RangeKey : MapItem
    {
        private readonly SortedDictionary<AtomicMatchKey, object> index;
        private readonly AtomicMatchKey startKey;
        private readonly AtomicMatchKey endKey;

        public RangeKey(UnicodeString start, UnicodeString end, SortedDictionary<AtomicMatchKey, object> index)
        {
            this.index = index;
            startKey = start == null ? null : matchKey(new StringValue(start));
            endKey = end == null ? null : matchKey(new StringValue(end));
        }

        private static AtomicMatchKey matchKey(AtomicValue value)
        {
            return value.getXPathMatchKey(null, CalendarValue.MISSING_TIMEZONE);
        }

        private bool inRange(AtomicMatchKey k)
        {
            return (startKey == null || index.Comparer.Compare(k, startKey) >= 0)
                   && (endKey == null || index.Comparer.Compare(k, endKey) <= 0);
        }

        /// <summary>The index entries within the range, in key order, as (key value, nodes) pairs.</summary>
        private IEnumerable<Saxon.Hej.ma.map.KeyValuePair> entries()
        {
            foreach (KeyValuePair<AtomicMatchKey, object> e in index)
            {
                if (startKey != null && index.Comparer.Compare(e.Key, startKey) < 0)
                {
                    continue;
                }
                if (endKey != null && index.Comparer.Compare(e.Key, endKey) > 0)
                {
                    yield break;
                }
                yield return new Saxon.Hej.ma.map.KeyValuePair(keyValue(e.Key), nodes(e.Value));
            }
        }

        /// <summary>The string value that an index key was made from.</summary>
        private static AtomicValue keyValue(AtomicMatchKey k)
        {
            if (k is AtomicValue.ValueKey vk && vk.getValue() is string s)
            {
                return new StringValue(s);
            }
            throw new InvalidCastException("Key index of saxon:key-map holds a key that is not a string: " + k);
        }

        /// <summary>The nodes recorded in the index for one key value.</summary>
        private static GroundedValue nodes(object entry)
        {
            switch (entry)
            {
                case GroundedValue g:
                    return g;
                case IEnumerable<Item> items:
                    return SequenceExtent.makeSequenceExtent(new List<Item>(items));
                default:
                    throw new InvalidCastException("Unexpected entry in key index: " + entry);
            }
        }

        private DictionaryMap materialize()
        {
            DictionaryMap map = new DictionaryMap();
            foreach (Saxon.Hej.ma.map.KeyValuePair e in entries())
            {
                map.initialPut(e.key, e.value);
            }
            return map;
        }

        public override GroundedValue get(AtomicValue key)
        {
            AtomicMatchKey k = matchKey(key);
            return inRange(k) && index.TryGetValue(k, out object entry) ? nodes(entry) : null;
        }

        public override int size()
        {
            int n = 0;
            foreach (Saxon.Hej.ma.map.KeyValuePair e in entries())
            {
                n++;
            }
            return n;
        }

        public override bool isEmpty()
        {
            return !entries().GetEnumerator().MoveNext();
        }

        public override AtomicIterator keys()
        {
            return materialize().keys();
        }

        public override IEnumerable<Saxon.Hej.ma.map.KeyValuePair> keyValuePairs()
        {
            return new List<Saxon.Hej.ma.map.KeyValuePair>(entries());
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
    }
}
