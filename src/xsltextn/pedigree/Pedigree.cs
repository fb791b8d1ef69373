using Saxon.Hej.value;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;

namespace Saxon.Eej.xsltextn.pedigree
{
    /**
     * A Pedigree object represents the ancestral history of an item within a data structure such
     * as an XDM map or array. Each Pedigree object points to its container (which is a map or array that is
     * both grounded - ie contains only concrete, materialized data - and also immutable, so there is
     * no risk of mutation replacing that object with a different object) and to the key (if the
     * container is a map) or index (if the container is an array).
     *
     * The root of the tree is represented by a special constant PEDIGREE_ROOT, whose container, key, and index are all
     * null.
     * 
     * @since 9.9
     */
    public class Pedigree
    {

        /**
         * A pedigree representing the ancestral information about the ultimate root of a tree.
         * The root is a map or array whose pedigree points to PEDIGREE_ROOT.
         * PEDIGREE_ROOT's container, key, and index are null.
         */
        public static readonly Pedigree PEDIGREE_ROOT = new Pedigree(null, null);

        /// <summary>
        /// Only one of key and index is meaningful: a map position sets key and leaves index at -1,
        /// and an array position sets index and leaves key null.
        /// </summary>
        private readonly PedigreeValue container;
        private AtomicValue key;
        private int index = -1;

        public Pedigree(PedigreeValue container, AtomicValue key)
        {
            this.container = container;
            this.key = key;
        }

        public Pedigree(PedigreeValue container, int index)
        {
            this.container = container;
            this.index = index;
        }

        /**
         * Get the container (a map or array) of the object that this pedigree records.
         * For PEDIGREE_ROOT the container is null
         *
         * @return the container. Null if this is the root.
         */

        public PedigreeValue getContainer()
        {
            return container;
        }

        /**
         * Get the index of the object adjacent to its container, on the assumption that
         * the container is an array
         * @return the index. -1 if this is the root.
         */

        public int getIndex()
        {
            return index;
        }

        /**
         * Get the key of the object adjacent to its container, on the assumption that
         * the container is a map
         * @return the key. Null if this is the root.
         */

        public AtomicValue getKey()
        {
            return key;
        }

        /// <summary>
        /// Wraps a map or array value so that it records this position. Atomic values, nodes and
        /// other items are returned unchanged.
        /// </summary>
        public GroundedValue makePedigreeValue(GroundedValue value)
        {
            // An item that is already pedigreed is unwrapped first, so its old position is
            // discarded and wrappers are never nested.
            if (value is PedigreeArrayItem)
            {
                return new PedigreeArrayItem(((PedigreeArrayItem)value).getBaseItem(), this);
            } 
            else if (value is PedigreeMapItem)
            {
                return new PedigreeMapItem(((PedigreeMapItem)value).getBaseItem(), this);
            } 
            else if (value is ArrayItem)
            {
                return new PedigreeArrayItem((ArrayItem)value, this);
            } 
            else if (value is MapItem)
            {
                return new PedigreeMapItem((MapItem)value, this);
            }
            else
            {
                return value;
            }
        }

    }
}
