/*
 * An abstract array that forwards every overridden array operation to a wrapped base array, so
 * subclasses can replace just the members they need to change. Operations that build a new array
 * return the base array's result as-is, so that result is not wrapped again and keeps no subclass
 * state.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.z;

namespace Saxon.Eej.xsltextn.pedigree
{
    public abstract class DelegatingArrayItem : AbstractArrayItem
    {

        /// <summary>
        /// The wrapped array; set once in the constructor and never replaced.
        /// </summary>
        private readonly ArrayItem baseItem;

        public DelegatingArrayItem(ArrayItem baseItem)
        {
            this.baseItem = baseItem;
        }

        public override GroundedValue get(int index)
        {
            return baseItem.get(index);
        }

        public override ArrayItem put(int index, GroundedValue newValue)
        {
            // The new array comes from the base, so a subclass's extra information is not carried
            // over to it.
            return baseItem.put(index, newValue);
        }

        public override int arrayLength()
        {
            return baseItem.arrayLength();
        }

        public override bool isEmpty()
        {
            return baseItem.isEmpty();
        }

        public override IEnumerable<GroundedValue> members()
        {
            return baseItem.members();
        }

        public override ArrayItem concat(ArrayItem other)
        {
            return baseItem.concat(other);
        }

        public override ArrayItem remove(int index)
        {
            return baseItem.remove(index);
        }

        public override ArrayItem removeSeveral(IntSet positions)
        {
            return baseItem.removeSeveral(positions);
        }

        public override ArrayItem subArray(int start, int end)
        {
            return baseItem.subArray(start, end);
        }

        public override ArrayItem insert(int position, GroundedValue member)
        {
            return baseItem.insert(position, member);
        }


        /// <summary>
        /// Virtual so subclasses can expose the unwrapped array; Pedigree.makePedigreeValue uses it
        /// to rewrap a value without nesting one wrapper inside another.
        /// </summary>
        public virtual ArrayItem getBaseItem()
        {
            return baseItem;
        }
    }
}
