// Plain stand-in for the runtime's java.lang.Runnable: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// A task with no result, run by a thread or an executor.
    /// </summary>
    public interface Runnable
    {
        void run();
    }
}
