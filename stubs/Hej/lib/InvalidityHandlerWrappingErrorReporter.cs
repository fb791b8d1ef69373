// Plain stand-in for the core engine's InvalidityHandlerWrappingErrorReporter: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.lib
{
    /// <summary>Passes each validation error to an ErrorReporter.</summary>
    public class InvalidityHandlerWrappingErrorReporter : InvalidityHandler
    {
        private readonly ErrorReporter errorReporter;

        public InvalidityHandlerWrappingErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
        }

        public ErrorReporter getErrorReporter()
        {
            return errorReporter;
        }

        public void startReporting(string systemId)
        {
        }

        public void reportInvalidity(Invalidity failure)
        {
            errorReporter.report(new XmlProcessingIncident(failure.getMessage(), failure.getErrorCode(),
                                                            new InvalidityLocation(failure)));
        }

        public Sequence endReporting()
        {
            return null;
        }

        private class InvalidityLocation : Saxon.Hej.s9api.Location
        {
            private readonly string systemId;
            private readonly int line;
            private readonly int column;

            public InvalidityLocation(Invalidity failure)
            {
                systemId = failure.getSystemId();
                line = failure.getLineNumber();
                column = failure.getColumnNumber();
            }

            public string getSystemId() { return systemId; }
            public string getPublicId() { return null; }
            public int getLineNumber() { return line; }
            public int getColumnNumber() { return column; }
            public Saxon.Hej.s9api.Location saveLocation() { return this; }
        }
    }
}
