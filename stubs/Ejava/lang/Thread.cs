// Plain stand-in for the runtime's java.lang.Thread: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// A thread that will run a Runnable, on a .NET thread.
    /// </summary>
    public class Thread
    {
        private readonly global::System.Threading.Thread thread;

        public Thread(Runnable runnable)
        {
            thread = new global::System.Threading.Thread(runnable.run);
        }

        /// <summary>Pauses the current thread for the given number of milliseconds.</summary>
        public static void sleep(long millis)
        {
            global::System.Threading.Thread.Sleep(global::System.TimeSpan.FromMilliseconds(millis));
        }
    }
}
