using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;

namespace Saxon.Impl.Parallel
{
    /// <summary>
    /// Evaluates an expression for each item of the focus of a context, using several threads,
    /// and delivers the results in the order of the items (as xsl:for-each with a threads
    /// attribute does). Items are taken from the focus on the calling thread; for each, the
    /// expression is evaluated on a worker thread in a new context whose focus is that item (at
    /// its position), and its result is held until all results before it have been delivered.
    /// At most the given number of evaluations are under way at a time.
    /// </summary>
    public class MultithreadedContextMappingIterator : SequenceIterator
    {
        private readonly Expression action;
        private readonly XPathContext context;
        private readonly FocusIterator source;
        private readonly int threads;
        private readonly Queue<Task<GroundedValue>> pending = new Queue<Task<GroundedValue>>();
        private SequenceIterator current;
        private bool exhausted;

        public MultithreadedContextMappingIterator(Expression action, XPathContext context, int threads)
        {
            this.action = action;
            this.context = context;
            source = context.getCurrentIterator();
            this.threads = Math.Max(1, threads);
        }

        /// <summary>Start evaluations until the window is full or the items run out.</summary>
        private void fill()
        {
            while (!exhausted && pending.Count < threads)
            {
                Item item = source.next();
                if (item == null)
                {
                    exhausted = true;
                    break;
                }
                XPathContext c = context.newContext();
                c.setCurrentIterator(new ManualIterator(item, source.position()));
                pending.Enqueue(Task.Run(() => SequenceTool.toGroundedValue(action.iterate(c))));
            }
        }

        public Item next()
        {
            while (true)
            {
                if (current != null)
                {
                    Item item = current.next();
                    if (item != null)
                    {
                        return item;
                    }
                    current = null;
                }
                fill();
                if (pending.Count == 0)
                {
                    return null;
                }
                // GetResult rethrows an evaluation error as it was thrown.
                GroundedValue value = pending.Dequeue().GetAwaiter().GetResult();
                current = value.iterate();
            }
        }

        /// <summary>Stop: no further evaluations are started; those under way finish unobserved.</summary>
        public void close()
        {
            exhausted = true;
            pending.Clear();
            current = null;
        }
    }
}
