// Plain stand-in for the runtime's java.util.concurrent.Future: only the members that src/ calls.
namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// The pending result of a task.
    /// </summary>
    public interface Future<V>
    {
        /// <summary>
        /// Waits for the task and returns its result; throws ExecutionException (with the task's
        /// exception as cause) if the task failed.
        /// </summary>
        V get();
    }
}
