using Saxon.Hej.lib;
using Saxon.Hej.s9api;

namespace Saxon.Api.Support
{
    /// <summary>
    /// The error reporter handed to the engine's compiler for the one set on the API's compiler:
    /// each error or warning is passed on to it; with none set, reports are dropped.
    /// </summary>
    public class ErrorReporterWrapper : ErrorReporter
    {
        private readonly ErrorReporter reporter;

        public ErrorReporterWrapper(ErrorReporter reporter)
        {
            this.reporter = reporter;
        }

        public void report(XmlProcessingError error)
        {
            reporter?.report(error);
        }
    }
}
