// Plain stand-in for the core engine's SchemaManager: only the members that src/ calls.
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.lib;

namespace Saxon.Hej.s9api
{
    /// <summary>
    /// Loads, imports and exports schema components for a processor and makes schema validators;
    /// the enterprise layer (src/ee/s9api) implements it.
    /// </summary>
    public abstract class SchemaManager
    {
        public abstract void setXsdVersion(string version);
        public abstract string getXsdVersion();
        public abstract void setErrorReporter(ErrorReporter reporter);
        public abstract ErrorReporter getErrorReporter();
        public abstract void setSchemaURIResolver(SchemaURIResolver resolver);
        public abstract SchemaURIResolver getSchemaURIResolver();
        public abstract void load(Source source);
        public abstract void importComponents(Source source);
        public abstract void exportComponents(Destination destination);
        public abstract SchemaValidator newSchemaValidator();
    }
}
