// Plain stand-in for the core engine's Instrumentation counters: only the members that src/ uses.
using System;
using System.Collections.Generic;

namespace Saxon.Hej.trace
{
    /// <summary>Named counters kept for diagnostics; report() lists them on the standard error output.</summary>
    public static class Instrumentation
    {
        private static readonly Dictionary<string, int> counters = new Dictionary<string, int>();

        public static void report()
        {
            lock (counters)
            {
                foreach (KeyValuePair<string, int> c in counters)
                {
                    Console.Error.WriteLine(c.Key + " = " + c.Value);
                }
            }
        }
    }
}
