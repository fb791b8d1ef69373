// Plain stand-in for the core engine's InvalidityReportGenerator: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.lib
{
    /// <summary>
    /// An invalidity handler that produces a validation report document; the enterprise layer
    /// (InvalidityReportGeneratorEE) builds the report. This base keeps the report's details.
    /// </summary>
    public class InvalidityReportGenerator : StandardInvalidityHandler
    {
        /// <summary>The namespace of validation report documents.</summary>
        public const string REPORT_NS = "http://saxon.sf.net/ns/validation";

        private string systemId;
        private string schemaName;
        private string xsdVersion;
        private int errorCount;

        public InvalidityReportGenerator(Configuration config) : base(config)
        {
        }

        public virtual void setSystemId(string id)
        {
            systemId = id;
        }

        public virtual void setSchemaName(string name)
        {
            schemaName = name;
        }

        public virtual void setXsdVersion(string version)
        {
            xsdVersion = version;
        }

        public virtual int getErrorCount()
        {
            return errorCount;
        }

        public virtual int getWarningCount()
        {
            return 0;
        }

        public override void reportInvalidity(Invalidity failure)
        {
            errorCount++;
            base.reportInvalidity(failure);
        }

        /// <summary>Adds the report's metadata; this base has no report document to add it to.</summary>
        public virtual void createMetaData()
        {
        }
    }
}
