// Plain stand-in for the runtime's java.util.concurrent.ExecutionException: only the members that src/ calls.
namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// Thrown when the result of a failed task is asked for; the cause is the task's exception.
    /// </summary>
    public class ExecutionException : global::System.Exception
    {
        public ExecutionException(global::System.Exception cause) : base(cause?.Message, cause)
        {
        }
    }
}
