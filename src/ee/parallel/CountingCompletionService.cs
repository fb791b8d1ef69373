using System.Collections.Concurrent;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.concurrent;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.parallel
{
    /// <summary>
    /// A CompletionService based on a Java ExecutorCompletionService, which maintains counts of the
    /// number of tasks submitted and the number of tasks completed
    /// </summary>
    /// @param <V> the type of data returned by tasks submitted to this completion service
    
    public class CountingCompletionService<V> : ExecutorCompletionService<V>
    {

        private readonly AtomicCounter submittedTasks = new AtomicCounter(0);

        private readonly AtomicCounter completedTasks = new AtomicCounter(0);

        /// <summary>Creates an ExecutorCompletionService using the supplied
        /// executor for base task execution and a
        /// <see cref="java.util.concurrent.LinkedBlockingQueue"/> as a completion queue.
        /// </summary>
        /// <param name="executor">the executor to use </param>
        /// <exception cref="java.lang.NullPointerException">if executor is {@code null} </exception>
        public CountingCompletionService(Executor executor) : base(executor)
        {

        }

        /// <summary>
        /// Creates an ExecutorCompletionService using the supplied executor for base task execution and the supplied queue as
        /// its completion queue.
        /// </summary>
        /// <param name="executor"> the executor to use </param>
        /// <param name="queue"> the queue to use as the completion queue; normally one dedicated for use by this service. This queue is treated as unbounded
        ///              -- failed attempted Queue.add operations for completed tasks cause them not to be retrievable from the completion
        ///              queue, and may also disable shutdown and other operations </param>
        /// <exception cref="NullPointerException"> if executor or queue are {@code null} </exception>
        public CountingCompletionService(Executor executor, BlockingCollection<Future<V>> queue) : base(executor, queue)
        {
        }


        /// <summary>
        /// Creates and executes a {@code Future} that will execute the given
        /// task.
        /// </summary>
        /// <param name="task"> the task to submit </param>
        /// <returns> a new {@code Future} representing pending completion of the task </returns>
        /// <exception cref="RejectedExecutionException"> if the task cannot be
        ///         scheduled for execution </exception>
        /// <exception cref="NullPointerException"> if the task is null </exception>
        public override Future<V> submit(Callable<V> task)
        {
            // Counted only after base.submit returns, so a rejected task is never counted.
            var result = base.submit(task);
            submittedTasks.incrementAndGet();
            return result;
        }

        /// <summary>
        /// Submits a value-returning task for execution and returns a Future representing the pending results of the task upon its completion.
        /// </summary>
        /// <param name="task"> the task to submit </param>
        /// <param name="result"> the result value </param>
        /// <returns> a Future representing pending completion of the task </returns>
        /// <exception cref="RejectedExecutionException"> if the task cannot be
        ///         scheduled for execution </exception>
        /// <exception cref="NullPointerException"> if the task is null </exception>
        public override Future<V> submit(Runnable task, V result)
        {
            var future = base.submit(task, result);
            submittedTasks.incrementAndGet();
            return future;
        }

        /// <summary>
        /// Retrieves and removes the Future representing the next completed task, waiting if none are yet present.
        /// </summary>
        /// <returns> the Future representing the next completed task </returns>
        public override Future<V> take()
        {
            var result = (Future<V>) base.take();
            // The counter rises only once a Future has been removed from the queue.
            completedTasks.incrementAndGet();
            return result;
        }
        
        /// <summary>
        /// Retrieves and removes the Future representing the next completed task or null if none are immediately present.
        /// </summary>
        /// <returns>the Future representing the next completed task, or null if none are present</returns>
        public override Future<V> poll()
        {
            var result = (Future<V>) base.poll();
            if (result != null)
            {
                // A null poll means nothing was ready and does not count as a completion.
                completedTasks.incrementAndGet();
            }
            return result;
        }

        /// <summary>
        /// Get the number of completed tasks
        /// </summary>
        public long getNumberOfCompletedTasks()
        {
            return completedTasks.get();
        }

        /// <summary>
        /// Get the number of tasks submitted
        /// </summary>
        public long getNumberOfSubmittedTasks()
        {
            return submittedTasks.get();
        }

        /// <summary>
        /// Test whether there are uncompleted tasks
        /// </summary>
        /// <returns>true if there are submitted tasks that have not yet been returned by take() or poll()</returns>
        public bool hasUncompletedTasks()
        {
            // The two counters are read separately, so the answer can lag behind tasks submitted
            // or completed in the meantime; it is exact only when no other thread is active.
            return completedTasks.get() < submittedTasks.get();
        }
    }

}
