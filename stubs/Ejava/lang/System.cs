// Plain stand-in for the runtime's java.lang.System: only the members that src/ calls.
using System.IO;

namespace Saxon.Ejava.lang
{
    /// <summary>
    /// Process-level services (exit, clock, system properties, array copying), handed on to .NET.
    /// </summary>
    public static class System
    {
        /// <summary>Ends the process with the given exit code.</summary>
        public static void exit(int code)
        {
            global::System.Environment.Exit(code);
        }

        /// <summary>A monotonic clock reading in nanoseconds.</summary>
        public static long nanoTime()
        {
            long ticks = global::System.Diagnostics.Stopwatch.GetTimestamp();
            return (long)(ticks * (1_000_000_000.0 / global::System.Diagnostics.Stopwatch.Frequency));
        }

        /// <summary>Milliseconds since 1970-01-01T00:00:00Z.</summary>
        public static long currentTimeMillis()
        {
            return global::System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// The value of a system property: "user.dir" is the current directory, "java.io.tmpdir" the
        /// temporary directory, "line.separator" the platform newline; any other name is read from
        /// the process environment, and is null when not set there.
        /// </summary>
        public static string getProperty(string name)
        {
            switch (name)
            {
                case "user.dir":
                    return Directory.GetCurrentDirectory();
                case "java.io.tmpdir":
                    return Path.GetTempPath();
                case "line.separator":
                    return global::System.Environment.NewLine;
                default:
                    return global::System.AppContext.GetData(name) as string
                           ?? global::System.Environment.GetEnvironmentVariable(name);
            }
        }

        /// <summary>A hash code based on object identity, ignoring any override of GetHashCode.</summary>
        public static int identityHashCode(object obj)
        {
            return global::System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>Copies length elements from src (from srcPos) to dest (from destPos).</summary>
        public static void arraycopy(global::System.Array src, int srcPos, global::System.Array dest, int destPos, int length)
        {
            global::System.Array.Copy(src, srcPos, dest, destPos, length);
        }
    }
}
