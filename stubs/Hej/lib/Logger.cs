// Plain stand-in for the core engine's Logger: only the members that src/ calls.

namespace Saxon.Hej.lib
{
    /// <summary>Receives diagnostic messages with a severity.</summary>
    public abstract class Logger
    {
        public const int INFO = 0;
        public const int WARNING = 1;
        public const int ERROR = 2;

        /// <summary>Writes one message with the given severity.</summary>
        public abstract void println(string message, int severity);

        /// <summary>A stream result whose text goes to this logger, line by line.</summary>
        public Saxon.Ejavax.xml.transform.stream.StreamResult asStreamResult()
        {
            return new Saxon.Ejavax.xml.transform.stream.StreamResult(new Saxon.Impl.Overrides.LoggingWriter(this));
        }

        public void info(string message)
        {
            println(message, INFO);
        }

        public void warning(string message)
        {
            println(message, WARNING);
        }

        public void error(string message)
        {
            println(message, ERROR);
        }

    }
}
