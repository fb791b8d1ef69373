using Saxon.Hej.om;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.parallel
{
    /// <summary>
    /// A FocusTrackingIterator for use in multithreaded code in which all methods are
    /// synchronized.
    /// </summary>
    public class MultithreadedFocusTrackingIterator : FocusTrackingIterator
    {

        /// <summary>
        /// Every call locks this object, so threads sharing the iterator see next, current and
        /// position change together.
        /// </summary>
        public MultithreadedFocusTrackingIterator(SequenceIterator @base) : base(@base)
        {
        }

        /// <summary>
        /// Get the underlying iterator.
        /// </summary>
        /// <returns>the underlying iterator.</returns>
        public override SequenceIterator getUnderlyingIterator()
        {
            lock (this)
            {
                return base.getUnderlyingIterator();
            }
        }

        /// <summary>
        /// Move to the next item in the base sequence.
        /// </summary>
        /// <returns>the next item in the base sequence, or null if there are no more items</returns>
        /// <exception cref="XPathException">if an error occurs reading the underlying sequence</exception>
        public override Item next()
        {
            lock (this)
            {
                return base.next();
            }
        }

        /// <summary>
        /// Get the current item, that is, the one returned by the most recent call on next().
        /// </summary>
        public override Item current()
        {
            lock (this)
            {
                return base.current();
            }
        }

        /// <summary>
        /// Get the current position, that is, the one returned by the most recent call on next().
        /// </summary>
        public override int position()
        {
            lock (this)
            {
                return base.position();
            }
        }

        public override bool supportsGetLength()
        {
            // Always true, because getLength is passed straight to the base iterator under the
            // same lock.
            return true;
        }

        public override int getLength()
        {
            lock (this)
            {
                return base.getLength();
            }
        }

        /// <summary>
        /// Test whether there are further items in the sequence.
        /// </summary>
        /// <returns>true if there are more items</returns>
        public override bool hasNext()
        {
            lock (this)
            {
                return base.hasNext();
            }
        }

        public override GroundedValue materialize()
        {
            lock (this)
            {
                // The lock is held while the remaining items are read, so no other thread can
                // advance the iterator during materialization.
                return SequenceTool.toGroundedValue(this);
            }
        }

        public override GroundedValue getResidue()
        {
            lock (this)
            {
                return base.getResidue();
            }
        }

        public override void close()
        {
            lock (this)
            {
                base.close();
            }
        }

        public override int getSiblingPosition(NodeInfo node, NodeTest nodeTest, int max)
        {
            lock (this)
            {
                return base.getSiblingPosition(node, nodeTest, max);
            }
        }
    }

}
