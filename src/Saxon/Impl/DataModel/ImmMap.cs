using System.Collections.Generic;
using System.Collections.Immutable;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Impl.DataModel {
    /// <summary>
    /// An XDM map held in an immutable dictionary. Keys are compared as map keys are (by their
    /// XPath match keys, with no collation and no implicit timezone). While a map is being
    /// built, initialPut adds entries in place; once the map is in use, addEntry and remove leave
    /// it unchanged and return new maps that share its entries.
    /// </summary>
    public class ImmMap : MapItem {
        private ImmutableDictionary<AtomicMatchKey, KeyValuePair> entries;

        /// <summary>Make an empty map.</summary>
        public ImmMap() {
            entries = ImmutableDictionary<AtomicMatchKey, KeyValuePair>.Empty;
        }

        private ImmMap(ImmutableDictionary<AtomicMatchKey, KeyValuePair> entries) {
            this.entries = entries;
        }

        /// <summary>A map with a single entry.</summary>
        public static ImmMap singleton(AtomicValue key, GroundedValue value) {
            ImmMap map = new ImmMap();
            map.initialPut(key, value);
            return map;
        }

        private static AtomicMatchKey keyOf(AtomicValue key) {
            return key.getXPathMatchKey(null, CalendarValue.MISSING_TIMEZONE);
        }

        /// <summary>
        /// Add an entry while the map is being built, replacing any entry with the same key.
        /// Returns true if there was such an entry.
        /// </summary>
        public bool initialPut(AtomicValue key, GroundedValue value) {
            AtomicMatchKey k = keyOf(key);
            bool existed = entries.ContainsKey(k);
            entries = entries.SetItem(k, new KeyValuePair(key, value));
            return existed;
        }

        public override GroundedValue get(AtomicValue key) {
            return entries.TryGetValue(keyOf(key), out KeyValuePair pair) ? pair.value : null;
        }

        public override int size() {
            return entries.Count;
        }

        public override bool isEmpty() {
            return entries.IsEmpty;
        }

        public override IEnumerable<KeyValuePair> keyValuePairs() {
            return entries.Values;
        }

        public override AtomicIterator keys() {
            return new KeyIterator(new List<KeyValuePair>(entries.Values));
        }

        public override MapItem addEntry(AtomicValue key, GroundedValue value) {
            return new ImmMap(entries.SetItem(keyOf(key), new KeyValuePair(key, value)));
        }

        public override MapItem remove(AtomicValue key) {
            AtomicMatchKey k = keyOf(key);
            return entries.ContainsKey(k) ? new ImmMap(entries.Remove(k)) : this;
        }

        /// <summary>True if every key is an instance of keyType and every value of valueType.</summary>
        public override bool conforms(AtomicType keyType, SequenceType valueType, TypeHierarchy th) {
            foreach (KeyValuePair pair in entries.Values) {
                if (!keyType.matches(pair.key, th)) {
                    return false;
                }
                int n = pair.value.getLength();
                int card = valueType.getCardinality();
                if ((n == 0 && !Cardinality.allowsZero(card))
                    || (n == 1 && (card & StaticProperty.ALLOWS_ONE) == 0)
                    || (n > 1 && !Cardinality.allowsMany(card))) {
                    return false;
                }
                foreach (Item item in pair.value.asIterable()) {
                    if (!valueType.getPrimaryType().matches(item, th)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The type map(K, item()*), where K is the common primitive type of the keys
        /// (xs:anyAtomicType when they differ or the map is empty).
        /// </summary>
        public override MapType getItemType(TypeHierarchy th) {
            AtomicType keyType = null;
            foreach (KeyValuePair pair in entries.Values) {
                AtomicType t = pair.key.getPrimitiveType();
                keyType = keyType == null || keyType.isSameType(t) ? t : BuiltInAtomicType.ANY_ATOMIC;
            }
            return new MapType(keyType ?? BuiltInAtomicType.ANY_ATOMIC, SequenceType.ANY_SEQUENCE);
        }

        public override UType getKeyUType() {
            UType u = UType.VOID;
            foreach (KeyValuePair pair in entries.Values) {
                u = u.union(pair.key.getUType());
            }
            return u;
        }

        private sealed class KeyIterator : AtomicIterator {
            private readonly List<KeyValuePair> pairs;
            private int index;

            public KeyIterator(List<KeyValuePair> pairs) {
                this.pairs = pairs;
            }

            public AtomicValue next() {
                return index < pairs.Count ? pairs[index++].key : null;
            }
        }
    }
}
