// Plain stand-in for the runtime's java.util.concurrent.ExecutorService: only the members that src/ calls.
namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// An executor that can be shut down and waited for.
    /// </summary>
    public interface ExecutorService : Executor
    {
        /// <summary>Accepts no new tasks; tasks already submitted still run.</summary>
        void shutdown();

        /// <summary>Waits for the submitted tasks to finish; true when all have finished.</summary>
        bool awaitTermination();
    }
}
