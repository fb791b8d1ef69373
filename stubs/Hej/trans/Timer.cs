// Plain stand-in for the core engine's Timer: only the members that src/ calls.
using System;

namespace Saxon.Hej.trans
{
    /// <summary>Timing and memory reports for the -t option.</summary>
    public static class Timer
    {
        /// <summary>Reports the memory that the process has in use (its working set).</summary>
        public static string showMemoryUsed()
        {
            long used = Environment.WorkingSet;
            return "Memory used: " + (used / 1000000) + "Mb";
        }
    }
}
