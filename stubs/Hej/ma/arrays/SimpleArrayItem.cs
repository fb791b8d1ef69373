// Plain stand-in for the core engine's SimpleArrayItem: only the members that src/ uses.
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.z;

namespace Saxon.Hej.ma.arrays
{
    /// <summary>An array held as a list of members; operations return new arrays.</summary>
    public class SimpleArrayItem : AbstractArrayItem
    {
        public static readonly SimpleArrayItem EMPTY_ARRAY = new SimpleArrayItem(new List<GroundedValue>());

        private readonly List<GroundedValue> content;

        public SimpleArrayItem(IList<GroundedValue> members)
        {
            content = new List<GroundedValue>(members);
        }

        /// <summary>An array with one single-item member for each item the iterator delivers.</summary>
        public static SimpleArrayItem makeSimpleArrayItem(SequenceIterator input)
        {
            List<GroundedValue> members = new List<GroundedValue>();
            Item item;
            while ((item = input.next()) != null)
            {
                members.Add(item);
            }
            return new SimpleArrayItem(members);
        }

        private void check(int index, int limit)
        {
            if (index < 0 || index >= limit)
            {
                throw new XPathException("Array index " + (index + 1) + " out of range (1 to " + limit + ")", "FOAY0001");
            }
        }

        public override GroundedValue get(int index)
        {
            check(index, content.Count);
            return content[index];
        }

        public override ArrayItem put(int index, GroundedValue newValue)
        {
            check(index, content.Count);
            List<GroundedValue> copy = new List<GroundedValue>(content);
            copy[index] = newValue;
            return new SimpleArrayItem(copy);
        }

        public override int arrayLength() => content.Count;
        public override bool isEmpty() => content.Count == 0;
        public override IEnumerable<GroundedValue> members() => content;

        public override ArrayItem concat(ArrayItem other)
        {
            return new SimpleArrayItem(content.Concat(other.members()).ToList());
        }

        public override ArrayItem remove(int index)
        {
            check(index, content.Count);
            List<GroundedValue> copy = new List<GroundedValue>(content);
            copy.RemoveAt(index);
            return new SimpleArrayItem(copy);
        }

        /// <summary>Removes the members at the given (0-based) positions.</summary>
        public override ArrayItem removeSeveral(IntSet positions)
        {
            return new SimpleArrayItem(content.Where((m, i) => !positions.contains(i)).ToList());
        }

        /// <summary>The members from start (inclusive) to end (exclusive), 0-based.</summary>
        public override ArrayItem subArray(int start, int end)
        {
            if (start < 0 || end > content.Count || start > end)
            {
                throw new XPathException("Array subrange " + (start + 1) + " to " + end + " is out of range", "FOAY0001");
            }
            return new SimpleArrayItem(content.GetRange(start, end - start));
        }

        public override ArrayItem insert(int position, GroundedValue member)
        {
            check(position, content.Count + 1);
            List<GroundedValue> copy = new List<GroundedValue>(content);
            copy.Insert(position, member);
            return new SimpleArrayItem(copy);
        }
    }
}
