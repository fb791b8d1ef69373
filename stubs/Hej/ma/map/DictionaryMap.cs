// Plain stand-in for the core engine's DictionaryMap: only the members that src/ uses.
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.ma.map
{
    /// <summary>
    /// A map built entry by entry (typically with string keys) and then read; keys are compared
    /// as map keys are (by their XPath equality match keys).
    /// </summary>
    public class DictionaryMap : MapItem
    {
        private readonly Dictionary<AtomicMatchKey, KeyValuePair> entries = new Dictionary<AtomicMatchKey, KeyValuePair>();

        private static AtomicMatchKey keyOf(AtomicValue key)
        {
            return key.getXPathMatchKey(null, CalendarValue.MISSING_TIMEZONE);
        }

        /// <summary>Adds (or replaces) an entry with a string key while the map is being built.</summary>
        public void initialPut(string key, GroundedValue value)
        {
            initialPut(new StringValue(key), value);
        }

        /// <summary>Adds (or replaces) an entry while the map is being built; true if the key was already present.</summary>
        public bool initialPut(AtomicValue key, GroundedValue value)
        {
            AtomicMatchKey k = keyOf(key);
            bool existed = entries.ContainsKey(k);
            entries[k] = new KeyValuePair(key, value);
            return existed;
        }

        public override GroundedValue get(AtomicValue key)
        {
            return entries.TryGetValue(keyOf(key), out KeyValuePair pair) ? pair.value : null;
        }

        public override int size() => entries.Count;
        public override bool isEmpty() => entries.Count == 0;
        public override IEnumerable<KeyValuePair> keyValuePairs() => entries.Values.ToList();

        public override AtomicIterator keys()
        {
            return new KeyIterator(entries.Values.Select(p => p.key).ToList());
        }

        public override MapItem addEntry(AtomicValue key, GroundedValue value)
        {
            DictionaryMap copy = copyMap();
            copy.initialPut(key, value);
            return copy;
        }

        public override MapItem remove(AtomicValue key)
        {
            DictionaryMap copy = copyMap();
            copy.entries.Remove(keyOf(key));
            return copy;
        }

        private DictionaryMap copyMap()
        {
            DictionaryMap copy = new DictionaryMap();
            foreach (KeyValuePair<AtomicMatchKey, KeyValuePair> e in entries)
            {
                copy.entries[e.Key] = e.Value;
            }
            return copy;
        }

        /// <summary>True if every key is an instance of keyType and every value an instance of valueType.</summary>
        public override bool conforms(AtomicType keyType, SequenceType valueType, TypeHierarchy th)
        {
            foreach (KeyValuePair pair in entries.Values)
            {
                if (!keyType.matches(pair.key, th))
                {
                    return false;
                }
                int n = pair.value.getLength();
                int card = valueType.getCardinality();
                if ((n == 0 && !Cardinality.allowsZero(card))
                    || (n == 1 && (card & StaticProperty.ALLOWS_ONE) == 0)
                    || (n > 1 && !Cardinality.allowsMany(card)))
                {
                    return false;
                }
                foreach (Item item in pair.value.asIterable())
                {
                    if (!valueType.getPrimaryType().matches(item, th))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>The type map(K, item()*), K being the common primitive type of the keys.</summary>
        public override MapType getItemType(TypeHierarchy th)
        {
            AtomicType keyType = null;
            foreach (KeyValuePair pair in entries.Values)
            {
                AtomicType t = pair.key.getPrimitiveType();
                keyType = keyType == null || keyType.isSameType(t) ? t : BuiltInAtomicType.ANY_ATOMIC;
            }
            return new MapType(keyType ?? BuiltInAtomicType.ANY_ATOMIC, SequenceType.ANY_SEQUENCE);
        }

        public override UType getKeyUType()
        {
            UType u = UType.VOID;
            foreach (KeyValuePair pair in entries.Values)
            {
                u = u.union(pair.key.getUType());
            }
            return u;
        }

        private sealed class KeyIterator : AtomicIterator
        {
            private readonly List<AtomicValue> keys;
            private int index;

            public KeyIterator(List<AtomicValue> keys)
            {
                this.keys = keys;
            }

            public AtomicValue next() => index < keys.Count ? keys[index++] : null;
        }
    }
}
