// Plain stand-in for the runtime's java.util.concurrent.ExecutorCompletionService: only the members that src/ calls.
using System.Collections.Concurrent;
using System.Threading;
using Saxon.Ejava.lang;

namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// Runs tasks on an executor and queues the future of each task as it completes, so the
    /// results can be taken in completion order.
    /// </summary>
    public class ExecutorCompletionService<V>
    {
        private readonly Executor executor;
        private readonly BlockingCollection<Future<V>> completionQueue;

        public ExecutorCompletionService(Executor executor)
            : this(executor, new BlockingCollection<Future<V>>())
        {
        }

        public ExecutorCompletionService(Executor executor, BlockingCollection<Future<V>> completionQueue)
        {
            if (executor == null || completionQueue == null)
            {
                throw new NullPointerException();
            }
            this.executor = executor;
            this.completionQueue = completionQueue;
        }

        public virtual Future<V> submit(Callable<V> task)
        {
            if (task == null)
            {
                throw new NullPointerException();
            }
            QueueingTask f = new QueueingTask(task.call, completionQueue);
            executor.execute(f);
            return f;
        }

        public virtual Future<V> submit(Runnable task, V result)
        {
            if (task == null)
            {
                throw new NullPointerException();
            }
            QueueingTask f = new QueueingTask(() => { task.run(); return result; }, completionQueue);
            executor.execute(f);
            return f;
        }

        /// <summary>Removes and returns the next completed future, waiting if none is ready.</summary>
        public virtual Future<V> take()
        {
            return completionQueue.Take();
        }

        /// <summary>Removes and returns the next completed future, or null if none is ready.</summary>
        public virtual Future<V> poll()
        {
            return completionQueue.TryTake(out Future<V> f) ? f : null;
        }

        /// <summary>
        /// A task that records its outcome and then puts itself on the completion queue.
        /// </summary>
        private sealed class QueueingTask : Future<V>, Runnable
        {
            private readonly global::System.Func<V> work;
            private readonly BlockingCollection<Future<V>> queue;
            private readonly ManualResetEventSlim done = new ManualResetEventSlim(false);
            private V result;
            private global::System.Exception failure;

            internal QueueingTask(global::System.Func<V> work, BlockingCollection<Future<V>> queue)
            {
                this.work = work;
                this.queue = queue;
            }

            public void run()
            {
                try
                {
                    result = work();
                }
                catch (global::System.Exception e)
                {
                    failure = e;
                }
                done.Set();
                queue.Add(this);
            }

            public V get()
            {
                done.Wait();
                if (failure != null)
                {
                    throw new ExecutionException(failure);
                }
                return result;
            }
        }
    }
}
