// Plain stand-in for the core engine's StandardLogger: only the members that src/ calls.
using System;
using System.IO;
using Saxon.Hej.lib;

namespace Saxon.Callbacks
{
    /// <summary>A logger that writes each message as a line to standard error, or to a supplied writer.</summary>
    public class StandardLogger : Logger
    {
        private TextWriter writer;

        public StandardLogger()
        {
        }

        public StandardLogger(TextWriter writer)
        {
            this.writer = writer;
        }

        public void setPrintStream(Saxon.Ejava.io.PrintStream stream)
        {
            writer = stream;
        }

        public override void println(string message, int severity)
        {
            TextWriter w = writer ?? Console.Error;
            w.WriteLine(message);
            w.Flush();
        }
    }
}
