// Plain stand-in for the core engine's StandardErrorReporter: only the members that src/ calls.
using System.Text;
using Saxon.Hej.s9api;

namespace Saxon.Hej.lib
{
    /// <summary>Writes errors and warnings, with their location and (optionally) error code, to a logger.</summary>
    public class StandardErrorReporter : ErrorReporter
    {
        private Logger logger;
        private bool outputErrorCodes = true;

        public StandardErrorReporter(Logger logger)
        {
            this.logger = logger;
        }

        public Logger getLogger()
        {
            return logger ?? new Saxon.Callbacks.StandardLogger();
        }

        public void setOutputErrorCodes(bool include)
        {
            outputErrorCodes = include;
        }

        /// <summary>
        /// Every warning is logged here. Saxon's StandardErrorReporter stops logging warnings once
        /// a set maximum has been reached, and this stub has no such limit.
        /// </summary>
        public void report(XmlProcessingError error)
        {
            StringBuilder sb = new StringBuilder(error.isWarning() ? "Warning" : "Error");
            if (outputErrorCodes && error.getErrorCode() != null)
            {
                sb.Append(" ").Append(error.getErrorCode().getLocalPart());
            }
            Location loc = error.getLocation();
            if (loc != null)
            {
                if (loc.getLineNumber() > 0)
                {
                    sb.Append(" on line ").Append(loc.getLineNumber());
                    if (loc.getColumnNumber() > 0)
                    {
                        sb.Append(" column ").Append(loc.getColumnNumber());
                    }
                }
                if (loc.getSystemId() != null)
                {
                    sb.Append(" of ").Append(loc.getSystemId());
                }
            }
            sb.Append(":\n  ").Append(error.getMessage());
            if (error.isWarning())
            {
                getLogger().warning(sb.ToString());
            }
            else
            {
                getLogger().error(sb.ToString());
            }
        }
    }
}
