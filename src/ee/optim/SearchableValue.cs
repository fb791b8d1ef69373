using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.optim {

    /// <summary>
    /// An implementation of GroundedValue which organizes its constituent items using some scheme to
    /// support fast searching
    /// </summary>

    public abstract class SearchableValue : GroundedValue {

        protected internal Item[] value;

        /// <summary>
        /// This is the number of valid items. value may be longer than end, and slots at index end
        /// and beyond are not part of the sequence.
        /// </summary>
        protected internal int end;

        /**
         * Find the items in this sequence that match given criteria
         * @param use             the use expression used to select which items are included.
         *                        if null then all items are returned
         * @param values          an iterator over the values to be matched against
         * @param convertUntypedToOther set to true if untypedAtomic items are to be converted to the
         *                        type of the other value before comparison
         * @param firstOnly       set to true if only the first matching item is required
         * @param comparer        the comparison object to be used
         * @param context         the dynamic context to be supplied to the comparer
         * @return a standalone sequence containing all matching values (XDM 3.1
         * will probably change this to return a map from matching values to
         * selected items)
         * @throws XPathException if anything goes wrong
         */


        public abstract SequenceIterator findItems(
                Expression use, SequenceIterator values, bool convertUntypedToOther,
                bool firstOnly, AtomicComparer comparer,
                XPathContext context);

        /**
         * Factory method to create a SearchableValue from an arbitrary sequence
         * @param iter an iterator over the items to be included in the value
         * @return a suitable implementation of SearchableValue
         */

        public static SearchableValue makeSearchableValue(SequenceIterator iter)  {
            Item[] items;
            int end;
            // When the length is known in advance, the array is sized exactly once. This relies on
            // the iterator yielding exactly that many items.
            if (SequenceTool.supportsGetLength(iter))
            {
                int len = SequenceTool.getLength(iter);
                items = new Item[len];
                int i = 0;
                Item it;
                while ((it = iter.next()) != null)
                {
                    items[i++] = it;
                }
                end = len;
            }
            else
            {
                int i = 0;
                items = new Item[20];
                Item it;
                while ((it = iter.next()) != null)
                {
                    // The array grows one slot early, doubling the current count. The copy happens
                    // when i reaches Length-1, so i is at least 19 and the new size is always
                    // larger than the old one.
                    if (i >= items.Length-1)
                    {
                        items = Arrays.copyOf(items, i * 2);
                    }
                    items[i++] = it;
                }
                // The array is trimmed only when more than 100 slots are unused. Smaller amounts
                // of slack are kept to avoid an extra copy.
                if (items.Length - i > 100)
                {
                    items = Arrays.copyOf(items, i);
                }
                end = i;
            }

            // Sequences of fewer than 8 items use the small form. Longer ones use the indexed
            // form.
            if (end < 8)
            {
                return new SmallSearchableValue(items, end);
            }
            else {
                return new IndexedValue(items, end);
            }
        }

        // from Sequence.iterate()
        public SequenceIterator iterate() {
            return new ArrayIterator.Of<Item>(value, 0, end);
        }

        // from Sequence.itemAt()
        public Item itemAt(int n) {
            if (n < 0 || n >= end) {
                return null;
            }
            return value[n];
        }

        // from GroundedValue.getLength()
        public int getLength() {
            return end;
        }

        // from GroundedValue.subsequence()
        public GroundedValue subsequence(int start, int length) {
            if (start < 0) {
                length += start;
                start = 0;
            }
            if (start >= end || length <= 0) {
                return EmptySequence.getInstance();
            }
            // A length that would run past end is cut back, so that the slots beyond end are never
            // included.
            if (length > end - start) {
                length = end - start;
            }
            return new SequenceExtent.Of<Item>(ListUtils.SubList(Arrays.asList(value), start, start + length));
        }

        // From Sequence.effectiveBooleanValue()
        public bool effectiveBooleanValue() {
            return ExpressionTool.effectiveBooleanValue(iterate());
        }

        // from GroundedValue.getUnicodeStringValue()
        public UnicodeString getUnicodeStringValue() {
            return SequenceTool.getStringValue(this);
        }

        // from GroundedValue.getStringValue()
        public string getStringValue() {
            return SequenceTool.stringify(this);
        }

        // Inherited from Sequence.head()
        public Item head() {
            // This test uses the array length rather than end, so an empty sequence held in a
            // non-empty array gives back value[0].
            if (value.Length == 0) {
                return null;
            }
            return value[0];
        }

        // Inherited from GroundedValue

        public GroundedValue reduce() {
            // Zero items reduce to the empty sequence and one item reduces to that item. Anything
            // longer stays as this value.
            int lenn = getLength();
            if (lenn == 0) {
                return EmptySequence.getInstance();
            }
            else if (lenn == 1) {
                return itemAt(0);
            }
            else {
                return this;
            }
        }


        public virtual GroundedValue materialize() {
            return SequenceTool.toGroundedValue(iterate());
        }

        public virtual string toShortString()
        {
            return Err.depictSequence(this).ToString();
        }

        public virtual IEnumerable<Item> asIterable()
        {
            return new GroundedValueAsIterable(this);
        }

        public virtual bool containsNode(NodeInfo sought)
        {
            return SingletonIntersectExpression.containsNode(iterate(), sought);
        }


        public virtual GroundedValue concatenate(params GroundedValue[] others)
        {
            ZenoChain<Item> chain = new ZenoChain<Item>();
            chain = chain.addAll(asIterable());
            foreach (GroundedValue val in others)
            {
                chain = chain.addAll(val.asIterable());
            }
            return new ZenoSequence(chain);

        }

        public virtual Sequence makeRepeatable()
        {
            return this;
        }

    }
}
