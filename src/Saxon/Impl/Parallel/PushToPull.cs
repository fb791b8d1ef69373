using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Impl.Parallel
{
    /// <summary>
    /// Turns a Pusher into an iterator. The pusher runs on a worker thread, in a new context made
    /// from the one given, and delivers its items (nodes built from its events included) into a
    /// bounded queue; the iterator takes them from the queue as they are asked for, so producing
    /// and consuming overlap. An error in the pusher is thrown by the iterator when it reaches
    /// that point; closing the iterator early stops the pusher.
    /// </summary>
    public class PushToPull
    {
        private const int Capacity = 64;

        private readonly Pusher pusher;
        private readonly XPathContext context;

        public PushToPull(Pusher pusher, XPathContext context)
        {
            this.pusher = pusher;
            this.context = context;
        }

        /// <summary>Start the pusher and return the iterator over what it delivers.</summary>
        public SequenceIterator getIterator()
        {
            var queue = new BlockingCollection<Item>(Capacity);
            var cancel = new CancellationTokenSource();
            var iterator = new QueueIterator(queue, cancel);
            XPathContext workerContext = context.newContext();
            PipelineConfiguration pipe = workerContext.getController().makePipelineConfiguration();
            Task.Run(() =>
            {
                try
                {
                    var writer = new QueueWriter(pipe, queue, cancel.Token);
                    var outputter = new ComplexContentOutputter(writer);
                    outputter.open();
                    pusher.push(outputter, workerContext);
                    outputter.close();
                }
                catch (OperationCanceledException)
                {
                    // the consumer stopped reading
                }
                catch (Exception e)
                {
                    iterator.failure = e;
                }
                finally
                {
                    queue.CompleteAdding();
                }
            });
            return iterator;
        }

        /// <summary>Receives the pushed sequence and hands each item to the queue.</summary>
        private sealed class QueueWriter : SequenceWriter
        {
            private readonly BlockingCollection<Item> queue;
            private readonly CancellationToken token;

            public QueueWriter(PipelineConfiguration pipe, BlockingCollection<Item> queue, CancellationToken token) : base(pipe)
            {
                this.queue = queue;
                this.token = token;
            }

            public override void write(Item item)
            {
                queue.Add(item, token);
            }
        }

        /// <summary>Takes the items from the queue; rethrows the pusher's failure once the items before it are read.</summary>
        private sealed class QueueIterator : SequenceIterator
        {
            private readonly BlockingCollection<Item> queue;
            private readonly CancellationTokenSource cancel;
            internal volatile Exception failure;

            public QueueIterator(BlockingCollection<Item> queue, CancellationTokenSource cancel)
            {
                this.queue = queue;
                this.cancel = cancel;
            }

            public Item next()
            {
                if (queue.TryTake(out Item item, Timeout.Infinite))
                {
                    return item;
                }
                // The queue is complete: the pusher has finished or failed.
                if (failure != null)
                {
                    Exception e = failure;
                    failure = null;
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
                }
                return null;
            }

            public void close()
            {
                cancel.Cancel();
            }
        }
    }
}
