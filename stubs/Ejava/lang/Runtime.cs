// Plain stand-in for the runtime's java.lang.Runtime: only the members that src/ calls.
namespace Saxon.Ejava.lang
{
    /// <summary>
    /// The running process, as far as src/ asks about it (the number of processors).
    /// </summary>
    public class Runtime
    {
        private static readonly Runtime current = new Runtime();

        private Runtime()
        {
        }

        public static Runtime getRuntime()
        {
            return current;
        }

        public int availableProcessors()
        {
            return global::System.Environment.ProcessorCount;
        }
    }
}
