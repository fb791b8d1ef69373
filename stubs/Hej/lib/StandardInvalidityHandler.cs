// Plain stand-in for the core engine's StandardInvalidityHandler: only the members that src/ calls.
using System.Text;
using Saxon.Hej.om;

namespace Saxon.Hej.lib
{
    /// <summary>Writes each validation error to the configuration's logger.</summary>
    public class StandardInvalidityHandler : InvalidityHandler
    {
        private readonly Configuration config;
        private Logger logger;

        public StandardInvalidityHandler(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public Logger getLogger()
        {
            return logger ?? config.getLogger();
        }

        public virtual void startReporting(string systemId)
        {
        }

        /// <summary>Logs the error with its location, path and the schema rule it breaks.</summary>
        public virtual void reportInvalidity(Invalidity failure)
        {
            StringBuilder sb = new StringBuilder("Validation error");
            if (failure.getLineNumber() > 0)
            {
                sb.Append(" on line ").Append(failure.getLineNumber());
                if (failure.getColumnNumber() > 0)
                {
                    sb.Append(" column ").Append(failure.getColumnNumber());
                }
            }
            if (failure.getSystemId() != null)
            {
                sb.Append(" of ").Append(failure.getSystemId());
            }
            sb.Append(":\n  ").Append(failure.getMessage());
            if (failure.getPath() != null)
            {
                sb.Append("\n  Path: ").Append(failure.getPath().ToString());
            }
            if (failure.getConstraintReference() != null)
            {
                sb.Append("\n  Constraint: ").Append(failure.getConstraintReference());
            }
            getLogger().error(sb.ToString());
        }

        public virtual Sequence endReporting()
        {
            return null;
        }
    }
}
