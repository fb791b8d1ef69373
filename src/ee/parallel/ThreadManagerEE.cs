/*
 * Runs child tasks on a thread pool that is created the first time it is needed, then waits for
 * those tasks to finish. getCompletionService builds the executor and a counting completion
 * service under a lock on first use, sized by the configuration's result-document thread limit.
 * waitForChildThreads takes completed tasks until every submitted one has been collected and
 * throws on the first failed outcome. It then shuts the executor down and waits for it to
 * terminate.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.concurrent;
using Saxon.Eej.config;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.trans;
using Console = System.Console;
using static Saxon.Ejava.lang.Runtime;

namespace Saxon.Eej.ee.parallel
{
    public class ThreadManagerEE : XPathContextMajor.ThreadManager
    {
        private readonly EnterpriseConfiguration config;

        private ExecutorService executorService;

        /// <summary>
        /// Counts tasks submitted and tasks taken, which is how waitForChildThreads knows when
        /// every task has been collected.
        /// </summary>
        private CountingCompletionService<Outcome<bool>> completionService;

        /// <summary>
        /// The unlocked null test is checked again inside activate, so callers racing on first use
        /// create only one executor.
        /// </summary>
        public CountingCompletionService<Outcome<bool>> getCompletionService() {
            if (completionService == null) {
                activate();
            }
            return completionService;
        }

        private void activate() {
            lock(this) {
                if (completionService == null) {
                    // A limit of zero or less becomes 1, so the pool always has at least one
                    // thread.
                    int threads = config.getResultDocumentThreadsLimit();
                    if (threads < 1) {
                        threads = 1;
                    }
                    executorService = config.getMultithreadingFactory().makeExecutorService(threads);
                    completionService = new CountingCompletionService<Outcome<bool>>(executorService);
                }
            }
        }

        public ThreadManagerEE(EnterpriseConfiguration config)
        {
            this.config = config;
        }

        public override void waitForChildThreads() {
            lock(this) {
                // If activation never happened, no task was ever submitted and there is nothing to
                // wait for.
                if (executorService == null) {
                    return;
                }
                try {
                    while (completionService.hasUncompletedTasks()) {
                        Future<Outcome<bool>> completedFuture = completionService.take();
                        Outcome<bool> result = completedFuture.get();
                        // A failed Outcome stops the wait; an exception other than XPathException
                        // is printed to standard error before it is wrapped and thrown.
                        if (!result.isSuccess()) {
                            Exception e = result.getException();
                            if (!(e is XPathException)) {
                                Console.Error.WriteLine(e);
                            }
                            throw XPathException.makeXPathException(e);
                        }
                    }
                } catch (Exception e) when (e is ThreadInterruptedException || e is ExecutionException) {
                    // This should not happen because xsl:result-document always waits for its children to complete
                    Console.Error.WriteLine(e);
                    throw new XPathException(e);
                } finally {
                    // Runs after a failure as well, so the pool is shut down once waiting starts;
                    // a pool that does not terminate is only reported, not thrown.
                    executorService.shutdown();
                    try {
                        if (!awaitTermination()) {
                            Console.Error.WriteLine("Some child xsl:result-document threads have not finished");
                        }
                    } catch (ThreadInterruptedException e) {
                        Console.Error.WriteLine(e);
                    }
                }
            }
        }
        
        private bool awaitTermination()
        {
            return executorService.awaitTermination();
        }
    }
}
