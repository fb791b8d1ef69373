using Saxon.Eej.config;
using Saxon.Ejava;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
    /**
     * A PreparedSchema than may contain components in a single target namespace;
     * when compiling an XSD file, a SingleNamespaceSchema is used to contain the components
     * defined within that file
     */

    public class SingleNamespaceSchema : PreparedSchema
    {
        private string targetNamespace;

        public SingleNamespaceSchema(EnterpriseConfiguration config, string targetNamespace)
            : base(config)
        {
            this.targetNamespace = targetNamespace;
        }

        public void setTargetNamespace(string targetNamespace)
        {
            // The setter trims whitespace, but the constructor stores the namespace exactly as
            // given.
            this.targetNamespace = Whitespace.trim(targetNamespace);
        }

        public string getTargetNamespace()
        {
            return targetNamespace;
        }
    }
}
