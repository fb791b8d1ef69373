/*
 * An abstract map that forwards lookups, size, key iteration, updates, type checks and ToString to
 * a wrapped base map, so subclasses override only what they decorate. Updating operations return
 * the base map's new map directly, without this wrapper or any subclass data.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.xsltextn.pedigree
{
    public abstract class DelegatingMapItem : MapItem
    {

        /// <summary>
        /// The wrapped map; assigned in the constructor and never replaced.
        /// </summary>
        private readonly MapItem baseItem;

        public DelegatingMapItem(MapItem baseItem)
        {
            this.baseItem = baseItem;
        }

        public override GroundedValue get(AtomicValue key)
        {
            return baseItem.get(key);
        }

        public override int size()
        {
            return baseItem.size();
        }

        public override bool isEmpty()
        {
            return baseItem.isEmpty();
        }

        public override AtomicIterator keys()
        {
            return baseItem.keys();
        }

        public override IEnumerable<KeyValuePair> keyValuePairs()
        {
            return baseItem.keyValuePairs();
        }

        public override MapItem addEntry(AtomicValue key, GroundedValue value)
        {
            // The result is the base map's own new map, so DeepUpdate, which calls this while
            // rebuilding containers, gets back an unwrapped map.
            return baseItem.addEntry(key, value);
        }

        public override MapItem remove(AtomicValue key)
        {
            return baseItem.remove(key);
        }

        public override bool conforms(AtomicType keyType, SequenceType valueType, TypeHierarchy th)
        {
            return baseItem.conforms(keyType, valueType, th);
        }

        /// <summary>
        /// Type information comes from the base map, so the wrapper reports the same map type as
        /// the map it wraps.
        /// </summary>
        public override MapType getItemType(TypeHierarchy th)
        {
            return baseItem.getItemType(th);
        }

        public override UType getKeyUType()
        {
            return baseItem.getKeyUType();
        }


        /// <summary>
        /// Lets Pedigree.makePedigreeValue reach the underlying map and rewrap it with a new
        /// pedigree instead of wrapping a wrapper.
        /// </summary>
        public MapItem getBaseItem()
        {
            return baseItem;
        }

        public override string ToString()
        {
            // Forwarded so the wrapper prints exactly like the map it wraps.
            return baseItem.ToString();
        }
    }
}
