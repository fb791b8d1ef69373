// Plain stand-in for the core engine's SequenceExtent: only the members that src/ uses.
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.om;
using Saxon.Hej.str;

namespace Saxon.Hej.value
{
    /// <summary>A sequence held in memory as a list of items.</summary>
    public abstract class SequenceExtent : GroundedValue
    {
        protected abstract IReadOnlyList<Item> items();

        /// <summary>A grounded value holding the items: the empty sequence, the single item, or an extent.</summary>
        public static GroundedValue makeSequenceExtent<T>(IList<T> input) where T : Item
        {
            if (input.Count == 0)
            {
                return EmptySequence.getInstance();
            }
            if (input.Count == 1)
            {
                return input[0];
            }
            return new Of<T>(new List<T>(input));
        }

        /// <summary>Reads the iterator to its end and holds the items.</summary>
        public static GroundedValue from(SequenceIterator iter)
        {
            List<Item> list = new List<Item>();
            Item item;
            while ((item = iter.next()) != null)
            {
                list.Add(item);
            }
            return makeSequenceExtent(list);
        }

        public Item head() => getLength() == 0 ? null : items()[0];
        public int getLength() => items().Count;
        public Item itemAt(int n) => n >= 0 && n < items().Count ? items()[n] : null;

        public SequenceIterator iterate()
        {
            return new ListIter(items());
        }

        public GroundedValue subsequence(int start, int length)
        {
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            List<Item> part = items().Skip(start).Take(System.Math.Max(0, length)).ToList();
            return makeSequenceExtent(part);
        }

        /// <summary>False if empty, true if it starts with a node, the value itself for one atomic item; FORG0006 otherwise.</summary>
        public bool effectiveBooleanValue()
        {
            IReadOnlyList<Item> list = items();
            if (list.Count == 0)
            {
                return false;
            }
            if (list[0] is NodeInfo)
            {
                return true;
            }
            if (list.Count == 1 && list[0] is AtomicValue av)
            {
                return av.effectiveBooleanValue();
            }
            throw new Saxon.Hej.trans.XPathException("Effective boolean value is not defined for a sequence of two or more items starting with an atomic value", "FORG0006");
        }

        public UnicodeString getUnicodeStringValue() => SequenceTool.getStringValue(this);

        /// <summary>The string values of the items, space-separated.</summary>
        public string getStringValue() => SequenceTool.stringify(this);

        public GroundedValue reduce()
        {
            IReadOnlyList<Item> list = items();
            return list.Count == 0 ? EmptySequence.getInstance() : list.Count == 1 ? list[0] : this;
        }

        public string toShortString()
        {
            return "(" + string.Join(", ", items().Take(3).Select(i => i.getStringValue())) + (items().Count > 3 ? ", ...)" : ")");
        }

        /// <summary>An extent over a list of items of one .NET type.</summary>
        public sealed class Of<T> : SequenceExtent where T : Item
        {
            private readonly List<Item> list;

            public Of(IEnumerable<T> items)
            {
                list = new List<Item>();
                foreach (T item in items)
                {
                    list.Add(item);
                }
            }

            protected override IReadOnlyList<Item> items() => list;
        }

        private sealed class ListIter : SequenceIterator
        {
            private readonly IReadOnlyList<Item> list;
            private int index;

            public ListIter(IReadOnlyList<Item> list)
            {
                this.list = list;
            }

            public Item next() => index < list.Count ? list[index++] : null;
        }
    }
}
