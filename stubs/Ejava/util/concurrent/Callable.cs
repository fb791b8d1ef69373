// Plain stand-in for the runtime's java.util.concurrent.Callable: only the members that src/ calls.
namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// A task that returns a result.
    /// </summary>
    public interface Callable<V>
    {
        V call();
    }
}
