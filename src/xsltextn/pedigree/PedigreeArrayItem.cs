using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;

namespace Saxon.Eej.xsltextn.pedigree
{
    /// <summary>
    /// An array that remembers where it sits in its parent structure. Members read through get,
    /// remove, subArray or members come back wrapped, pointing at this array.
    /// </summary>
    public class PedigreeArrayItem : DelegatingArrayItem, PedigreeValue
    {

        internal Pedigree pedigree;

        /**
         * Construct a PedigreeArrayItem around a base array for which the pedigree is PEDIGREE_ROOT, meaning
         * there is no parent
         *
         * @param baseItem the immutable base array
         */

        public PedigreeArrayItem(ArrayItem baseItem) : this(baseItem, Pedigree.PEDIGREE_ROOT)
        {
        }

        /**
         * Constructs a PedigreeArrayItem around a base array, and with a given pedigree object referring back to the
         * item's parent value.
         *
         * @param baseItem the immutable array, expected to consist entirely of concrete data objects (grounded objects)
         * @param pedigree the pedigree, pointing to the owning map or array value.
         */

        public PedigreeArrayItem(ArrayItem baseItem, Pedigree pedigree) : base(baseItem)
        {
            this.pedigree = pedigree;
        }

        /**
         * Get the member of the array at a specified zero-based index, carrying pedigree
         * information that points back to this array.
         *
         * @param index the position of the array member to be retrieved, zero-based.
         * @return the value at the given position
         */

        public override GroundedValue get(int index)
        {
            // Each call makes a new wrapper, so two reads of the same member are different objects
            // that share the same base item.
            GroundedValue value = base.get(index);
            Pedigree pedigree = new Pedigree(this, index);
            return pedigree.makePedigreeValue(value);
          }

        
        /**
         * Remove a given position from an array, creating a new array. The supplied position
         * must be within range.
         *
         * @param index the position to remove, counting the first member of the array as position zero
         * @return the new array created by removing the specified item
         */

        public override ArrayItem remove(int index)
        {
            // The capacity assumes the index is in range; an out-of-range index is handled by the
            // base remove.
            IList<GroundedValue> list = new List<GroundedValue>(arrayLength() - 1);
            int newIndex = 0;
            foreach (GroundedValue member in base.remove(index).members())
            {
                // Pedigree indexes refer to positions in this original array. For example,
                // removing index 1 from [a,b,c] gives members with indexes 0 and 2, so later
                // updates go to the right place in the original.
                if (newIndex == index)
                {
                    newIndex++;
                }
                Pedigree pedigree = new Pedigree(this, newIndex++);
                list.Add(pedigree.makePedigreeValue(member));
            }
            // The result is a plain SimpleArrayItem with no pedigree of its own, although its
            // members are pedigreed.
            return new Hej.ma.arrays.SimpleArrayItem(list);
        }

        /// <summary>
        /// Get a subarray (a new array containing a given slice of the original)
        /// </summary>
        /// <param name="start">The first member of the slice (zero-based)</param>
        /// <param name="end">The position of the first member not in the slice</param>
        /// <returns>The required slice</returns>

        public override ArrayItem subArray(int start, int end)
        {
            IList<GroundedValue> list = new List<GroundedValue>(end - start);
            int index = start;
            foreach (GroundedValue member in base.subArray(start, end).members())
            {
                // Indexes start at start, not zero, so each member points to its position in this
                // array. For example, subArray(2,4) gives indexes 2 and 3.
                Pedigree pedigree = new Pedigree(this, index++);
                list.Add(pedigree.makePedigreeValue(member));
            }
            return new Hej.ma.arrays.SimpleArrayItem(list);
        }

        public override IEnumerable<GroundedValue> members()
        {
            // The whole list is built eagerly, with each member wrapped to point back to this
            // array.
            IList<GroundedValue> list = new List<GroundedValue>();
            int index = 0;
            foreach (GroundedValue member in base.members())
            {
                Pedigree pedigree = new Pedigree(this, index++);
                list.Add(pedigree.makePedigreeValue(member));
            }
            return list;
        }

        /**
         * Get the pedigree of this array, pointing to its containing map or array
         *
         * @return the pedigree; PEDIGREE_ROOT if this array has no parent
         */

        public Pedigree getPedigree()
        {
            return this.pedigree;
        }

        public override ArrayItem getBaseItem()
        {
            return base.getBaseItem();
        }

        /**
         * Get the ultimate owner of this value after chasing back through the pedigree tree
         * @return the root map or array of the tree; or
         * this item itself if it has no parent
         */
        public virtual PedigreeValue getOrigin()
        {
            Pedigree pedigree = getPedigree();
            // Reference comparison: only the shared PEDIGREE_ROOT instance ends the walk up the
            // parent chain.
            if (pedigree == Pedigree.PEDIGREE_ROOT)
            {
                return this;
            }
            return pedigree.getContainer().getOrigin();
        }

    }
}
