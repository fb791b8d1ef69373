using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.str;
using Saxon.Hej.z;

namespace Saxon.Impl.Overrides
{
    /// <summary>
    /// Iterates code points across a list of string segments as one continuous sequence.
    /// </summary>
    public class ZenoStringCodepoints : IntIterator
    {

        private bool finished = false;
        private readonly IEnumerator<UnicodeString> outerIterator;
        private IntIterator innerIterator;

        public ZenoStringCodepoints(IList<UnicodeString> segments) 
        {
            outerIterator = segments.GetEnumerator();
            // Looking ahead in the constructor makes hasNext correct before the first next call.
            // An empty list starts finished.
            lookAhead();
        }

        /**
         *  Returns {@code true} if the iteration has more elements.
         *
         * @return true if the iteration has more elements
         */

        public bool hasNext()
        {
            return !finished;
        }

        /**
         *  Returns the next element in the iteration.
         *
         * @return the next element in the iteration
         */

        public int next()
        {
            if (finished)
            {
                throw new NoSuchElementException();
            }
            int codepoint = innerIterator.next();
            // Advancing as soon as a segment runs out keeps finished accurate. Empty segments
            // are skipped by lookAhead, so innerIterator always has something to return.
            if (!innerIterator.hasNext())
            {
                lookAhead();
            }
            return codepoint;
        }

        private void lookAhead()
        {
            while (outerIterator.MoveNext())
            {
                innerIterator = outerIterator.Current.codePoints();
                if (innerIterator.hasNext())
                {
                    return;
                }
            }
            finished = true;
        }
    }
}
