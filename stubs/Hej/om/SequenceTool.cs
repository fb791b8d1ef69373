// Plain stand-in for the core engine's SequenceTool: static helpers on sequences; only the members that src/ calls.
using System;
using Type = Saxon.Hej.type.Type;
using System.Collections.Generic;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.om
{
    public static class SequenceTool
    {
        /// <summary>Returned by comparisons when two values have no defined order.</summary>
        public const int INDETERMINATE_ORDERING = int.MinValue;

        /// <summary>Reads the iterator to the end and holds the items in memory.</summary>
        public static GroundedValue toGroundedValue(SequenceIterator iterator)
        {
            return SequenceExtent.from(iterator);
        }

        /// <summary>A sequence that reads the iterator only when (and as far as) it is used.</summary>
        public static Sequence toLazySequence(SequenceIterator iterator)
        {
            return new LazySequence(iterator);
        }

        /// <summary>Passes each item of the iterator to the consumer, in order.</summary>
        public static void supply(SequenceIterator iterator, ItemConsumer<Item> consumer)
        {
            Item item;
            while ((item = iterator.next()) != null)
            {
                consumer(item);
            }
        }

        /// <summary>Each item as a sequence of its own: used to build argument arrays.</summary>
        public static Sequence[] fromItems(params Item[] items)
        {
            Sequence[] seq = new Sequence[items.Length];
            Array.Copy(items, seq, items.Length);
            return seq;
        }

        public static Sequence[] makeSequenceArray(int length)
        {
            return new Sequence[length];
        }

        /// <summary>The item at a zero-based position of a sequence, or null if there is none.</summary>
        public static Item itemAt(Sequence sequence, int index)
        {
            if (sequence is GroundedValue g)
            {
                return g.itemAt(index);
            }
            SequenceIterator iter = sequence.iterate();
            Item item = null;
            for (int i = 0; i <= index; i++)
            {
                item = iter.next();
                if (item == null)
                {
                    return null;
                }
            }
            iter.close();
            return item;
        }

        /// <summary>True if the iterator can tell its length without being read.</summary>
        public static bool supportsGetLength(SequenceIterator iterator)
        {
            return iterator is LastPositionFinder f && f.supportsGetLength();
        }

        /// <summary>The number of items the iterator will deliver; it must support getLength.</summary>
        public static int getLength(SequenceIterator iterator)
        {
            if (iterator is LastPositionFinder f && f.supportsGetLength())
            {
                return f.getLength();
            }
            throw new InvalidOperationException("This iterator cannot report its length without being consumed");
        }

        /// <summary>The string values of the items, separated by single spaces.</summary>
        public static string stringify(GroundedValue value)
        {
            return getStringValue(value).ToString();
        }

        public static UnicodeString getStringValue(GroundedValue value)
        {
            UnicodeBuilder builder = new UnicodeBuilder();
            bool first = true;
            foreach (Item item in value.asIterable())
            {
                if (!first)
                {
                    builder.append(' ');
                }
                first = false;
                builder.accept(item.getUnicodeStringValue());
            }
            return builder.toUnicodeString();
        }

        public static AttributeMap attributeMapFromList(IList<AttributeInfo> list)
        {
            return AttributeMap.fromList(list);
        }

        /// <summary>The most specific item type of an item, as the type hierarchy sees it.</summary>
        public static ItemType getItemType(Item item, TypeHierarchy th)
        {
            return Type.getItemType(item, th);
        }
    }
}
