// Plain stand-in for the core engine's InvalidityHandlerWrappingErrorReporter: only the members that src/ calls.
using Saxon.Hej.expr.parser;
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
                                                            new Loc(failure.getSystemId(), failure.getLineNumber(), failure.getColumnNumber())));
        }

        public Sequence endReporting()
        {
            return null;
        }
    }
}
