using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.xsltextn.pedigree
{
    /// <summary>
    /// A map that remembers where it sits in its parent. Values read through get or keyValuePairs
    /// come back wrapped, pointing at this map under their key.
    /// </summary>
    public class PedigreeMapItem : DelegatingMapItem, PedigreeValue
    {
        private readonly Pedigree pedigree;

        /**
         * Construct a PedigreeMapItem around a base map for which the pedigree is PEDIGREE_ROOT, meaning
         * there is no parent
         *
         * @param baseItem the immutable base map
         */

        public PedigreeMapItem(MapItem baseItem) : this(baseItem, Pedigree.PEDIGREE_ROOT)
        {
        }

        /**
         * Construct a PedigreeMapItem around a base map, with associated pedigree data
         *
         * @param baseItem the base map, which must be grounded and immutable
         * @param pedigree the pedigree within the overall tree of data values
         */
        public PedigreeMapItem(MapItem baseItem, Pedigree pedigree) : base(baseItem)
        {
            this.pedigree = pedigree;
        }

        /**
         * Get the value associated with a given key. Returns null if the key is not present
         *
         * @param key the value of the key
         * @return the value associated with the key, or null if the key is not present
         */

        public override GroundedValue get(AtomicValue key)
        {
            // A missing key gives null from the base map, and that null falls through unchanged.
            GroundedValue value = base.get(key);
            if (value is ArrayItem)
            {
                Pedigree pedigree = new Pedigree(this, key);
                return new PedigreeArrayItem((ArrayItem)value, pedigree);
            }
            else if (value is MapItem)
            {
                Pedigree pedigree = new Pedigree(this, key);
                return new PedigreeMapItem((MapItem)value, pedigree);
            }
            else
            {
                return value;
            }
        }

        /**
         * Iterate over the key-value pairs
         *
         * @return an iterator over all the key-value pairs in the map
         */

        public override IEnumerable<KeyValuePair> keyValuePairs()
        {
            IList<KeyValuePair> list = new List<KeyValuePair>();
            foreach (KeyValuePair pair in base.keyValuePairs())
            {
                Pedigree pedigree = new Pedigree(this, pair.key);
                GroundedValue value = pedigree.makePedigreeValue(pair.value);
                list.Add(new KeyValuePair(pair.key, value));
            }
            return list;
        }

        /**
         * Get the pedigree of this map, pointing to its containing map or array
         *
         * @return the pedigree; PEDIGREE_ROOT if this map has no parent
         */

        public Pedigree getPedigree()
        {
            return this.pedigree;
        }

        /**
         * Get the ultimate owner of this value after chasing back through the pedigree tree
         * @return the root map or array of the tree; or
         * this item itself if it has no parent
         */
        public virtual PedigreeValue getOrigin()
        {
            Pedigree pedigree = getPedigree();
            if (pedigree == Pedigree.PEDIGREE_ROOT)
            {
                return this;
            }
            return pedigree.getContainer().getOrigin();
        }

    }
}
