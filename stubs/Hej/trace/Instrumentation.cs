// Plain stand-in for the core engine's Instrumentation counters: only the members that src/ uses.
namespace Saxon.Hej.trace
{
    /// <summary>Diagnostic counters. Nothing in this stand-in counts anything, so report() has nothing to list.</summary>
    public static class Instrumentation
    {
        public static void report()
        {
        }
    }
}
