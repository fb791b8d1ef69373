// Plain stand-in for the runtime's java.util.concurrent.Executor: only the members that src/ calls.
using Saxon.Ejava.lang;

namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// Runs submitted tasks, on threads of its choosing.
    /// </summary>
    public interface Executor
    {
        void execute(Runnable command);
    }
}
