// Plain stand-in for the runtime's atomic counter: only the members that src/ calls.
using System.Threading;

namespace Saxon.Ejava.util.concurrent
{
    /// <summary>
    /// A long counter that can be read and incremented safely from several threads.
    /// </summary>
    public class AtomicCounter
    {
        private long value;

        public AtomicCounter(long initial)
        {
            value = initial;
        }

        public long incrementAndGet()
        {
            return Interlocked.Increment(ref value);
        }

        public long get()
        {
            return Interlocked.Read(ref value);
        }
    }
}
