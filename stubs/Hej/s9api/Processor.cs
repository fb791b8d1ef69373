// Plain stand-in for the core engine's Processor: only the members that src/ calls.
using System;
using Saxon.Hej.lib;

namespace Saxon.Hej.s9api
{
    /// <summary>
    /// The entry object of the API: it wraps a configuration and makes the schema manager,
    /// serializers and compilers that work with it.
    /// </summary>
    public class Processor
    {
        private readonly Configuration config;
        private SchemaManager schemaManager;

        public Processor(Configuration config)
        {
            this.config = config;
        }

        public Configuration getUnderlyingConfiguration()
        {
            return config;
        }

        public void setConfigurationProperty<T>(Feature<T> feature, T value)
        {
            config.setConfigurationProperty(feature, value);
        }

        public T getConfigurationProperty<T>(Feature<T> feature)
        {
            return config.getConfigurationProperty(feature);
        }

        /// <summary>
        /// Returns the schema manager, made on first use by the enterprise layer's implementation
        /// (which must be present in the program); it is null for a configuration of another edition.
        /// </summary>
        public SchemaManager getSchemaManager()
        {
            if (schemaManager == null && config.getEditionCode() == "EE")
            {
                Type t = typeof(Processor).Assembly.GetType("Saxon.Eej.ee.s9api.SchemaManagerImpl");
                if (t == null)
                {
                    throw new NotSupportedException("The schema manager implementation is not present in this program");
                }
                schemaManager = (SchemaManager)Activator.CreateInstance(t, this);
            }
            return schemaManager;
        }

        public Serializer newSerializer()
        {
            return new Serializer(this);
        }

        public Serializer newSerializer(Saxon.Ejava.io.File file)
        {
            Serializer s = new Serializer(this);
            s.setOutputFile(file);
            return s;
        }

        public XsltCompiler newXsltCompiler()
        {
            return new XsltCompiler(this);
        }
    }
}
