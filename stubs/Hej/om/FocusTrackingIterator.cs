// Plain stand-in for the core engine's FocusTrackingIterator: wraps an iterator and tracks the focus (current item, position, last).
using System.Collections.Generic;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Wraps a SequenceIterator, remembering the current item and its position. When the length is asked
    /// for and the base iterator cannot tell it, the remaining items are read ahead into a buffer.
    /// </summary>
    public class FocusTrackingIterator : FocusIterator
    {
        private readonly SequenceIterator @base;
        private readonly Queue<Item> lookahead = new Queue<Item>();
        private bool baseExhausted;
        private Item curr;
        private int pos;

        public FocusTrackingIterator(SequenceIterator @base)
        {
            this.@base = @base;
        }

        public virtual SequenceIterator getUnderlyingIterator()
        {
            return @base;
        }

        private Item readBase()
        {
            if (lookahead.Count > 0)
            {
                return lookahead.Dequeue();
            }
            if (baseExhausted)
            {
                return null;
            }
            Item item = @base.next();
            if (item == null)
            {
                baseExhausted = true;
            }
            return item;
        }

        public virtual Item next()
        {
            curr = readBase();
            pos = curr == null ? -1 : pos + 1;
            return curr;
        }

        public virtual Item current()
        {
            return curr;
        }

        public virtual int position()
        {
            return pos;
        }

        public virtual bool hasNext()
        {
            if (lookahead.Count > 0)
            {
                return true;
            }
            if (baseExhausted)
            {
                return false;
            }
            Item item = @base.next();
            if (item == null)
            {
                baseExhausted = true;
                return false;
            }
            lookahead.Enqueue(item);
            return true;
        }

        public virtual bool supportsGetLength()
        {
            return true;
        }

        /// <summary>The number of items in the whole sequence (the XPath last()).</summary>
        public virtual int getLength()
        {
            if (lookahead.Count == 0 && !baseExhausted && @base is LastPositionFinder f && f.supportsGetLength())
            {
                return f.getLength();
            }
            while (!baseExhausted)
            {
                Item item = @base.next();
                if (item == null)
                {
                    baseExhausted = true;
                }
                else
                {
                    lookahead.Enqueue(item);
                }
            }
            return (pos < 0 ? 0 : pos) + lookahead.Count;
        }

        /// <summary>The items not yet read, as a grounded value; reading them moves the iterator to the end.</summary>
        public virtual GroundedValue materialize()
        {
            return getResidue();
        }

        public virtual GroundedValue getResidue()
        {
            List<Item> rest = new List<Item>();
            Item item;
            while ((item = readBase()) != null)
            {
                rest.Add(item);
            }
            return SequenceExtent.makeSequenceExtent(rest);
        }

        public virtual void close()
        {
            @base.close();
        }

        /// <summary>
        /// The position (1-based) of a node among its preceding siblings that satisfy the node test,
        /// counting at most max siblings.
        /// </summary>
        public virtual int getSiblingPosition(NodeInfo node, NodeTest nodeTest, int max)
        {
            int count = 1;
            AxisIterator prev = node.iterateAxis(AxisInfo.PRECEDING_SIBLING, nodeTest);
            while (prev.next() != null && count < max)
            {
                count++;
            }
            return count;
        }
    }
}
