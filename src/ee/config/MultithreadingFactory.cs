/*
 * Creates the concurrency helpers for an enterprise configuration: an item-mapping iterator that
 * is handed this factory, a thread manager built from the stored configuration, and threads that
 * wrap a runnable.
 */
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Impl.Parallel;
using Saxon.Eej.ee.parallel;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Eej.config;
using Saxon.Hej.trans;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.concurrent;

namespace Saxon.Eej.ee.config;

public class MultithreadingFactory {
    private readonly EnterpriseConfiguration config;

    public MultithreadingFactory(EnterpriseConfiguration config) {
        this.config = config;
    }

    public SequenceIterator makeMultithreadedItemMappingIterator(SequenceIterator @base,
                                                                 ItemMappingFunction action) {
        // The factory passes itself to the iterator, so every iterator made here refers back to
        // the same factory instance.
        return new MultithreadedItemMappingIterator(@base, action, this);
    }

    public XPathContextMajor.ThreadManager makeThreadManager() {
        // Each call builds a new thread manager from the configuration; nothing is cached between
        // calls.
        return new ThreadManagerEE(config);
    }

    public ExecutorService makeExecutorService(int threads) {
        return null;
    }

    public Thread makeThread(Runnable runnable) {
        return new Thread(runnable);
    }
}
