// Plain stand-in for the core engine's fn:insert-before function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>fn:insert-before.</summary>
    public class InsertBefore : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            long pos = ((IntegerValue)arguments[1].head()).longValue();
            return new LazySequence(new InsertIterator(arguments[0].iterate(), arguments[2].iterate(), (int)Math.Max(1, Math.Min(pos, int.MaxValue))));
        }

        /// <summary>Iterator over a base sequence with another sequence inserted before the given (1-based) position.</summary>
        public class InsertIterator : SequenceIterator
        {
            private readonly SequenceIterator baseIter;
            private readonly SequenceIterator insert;
            private readonly int insertPosition;
            private int position = 0;
            private bool insertDone = false;

            public InsertIterator(SequenceIterator baseIter, SequenceIterator insert, int insertPosition)
            {
                this.baseIter = baseIter;
                this.insert = insert;
                this.insertPosition = insertPosition < 1 ? 1 : insertPosition;
            }

            public Item next()
            {
                // position counts the base items delivered so far
                if (!insertDone && position + 1 >= insertPosition)
                {
                    Item i = insert.next();
                    if (i != null)
                    {
                        return i;
                    }
                    insertDone = true;
                }
                Item b = baseIter.next();
                if (b != null)
                {
                    position++;
                    return b;
                }
                if (!insertDone)
                {
                    // the base sequence ended before the insert position: the inserted items follow it
                    Item i = insert.next();
                    if (i != null)
                    {
                        return i;
                    }
                    insertDone = true;
                }
                return null;
            }

            public void close()
            {
                baseIter.close();
                insert.close();
            }
        }
    }
}
