using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Eej.ee.config;

namespace Saxon.Impl.Parallel
{
    /// <summary>
    /// Applies a mapping function to each item of a sequence using several threads, and delivers
    /// the results in the order of the items; an item for which the function gives nothing
    /// contributes nothing. Items are read on the calling thread, the function runs on worker
    /// threads, and at most one mapping per processor is under way at a time.
    /// </summary>
    public class MultithreadedItemMappingIterator : SequenceIterator
    {
        private readonly SequenceIterator @base;
        private readonly ItemMappingFunction action;
        private readonly int window = Math.Max(1, Environment.ProcessorCount);
        private readonly Queue<Task<Item>> pending = new Queue<Task<Item>>();
        private bool exhausted;

        public MultithreadedItemMappingIterator(SequenceIterator @base, ItemMappingFunction action, MultithreadingFactory factory)
        {
            this.@base = @base;
            this.action = action;
        }

        private void fill()
        {
            while (!exhausted && pending.Count < window)
            {
                Item item = @base.next();
                if (item == null)
                {
                    exhausted = true;
                    break;
                }
                pending.Enqueue(Task.Run(() => action.mapItem(item)));
            }
        }

        public Item next()
        {
            while (true)
            {
                fill();
                if (pending.Count == 0)
                {
                    return null;
                }
                // GetResult rethrows a mapping error as it was thrown.
                Item result = pending.Dequeue().GetAwaiter().GetResult();
                if (result != null)
                {
                    return result;
                }
            }
        }

        /// <summary>Stop: no further mappings are started, and the base sequence is closed.</summary>
        public void close()
        {
            exhausted = true;
            pending.Clear();
            @base.close();
        }
    }
}
