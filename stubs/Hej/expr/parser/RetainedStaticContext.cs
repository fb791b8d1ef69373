// Plain stand-in for the core engine's RetainedStaticContext class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the parts of the static context that are kept at run time: package,
    /// base URI, default collation, default element namespace, decimal formats, in-scope namespaces.</summary>
    public class RetainedStaticContext : NamespaceResolver
    {
        private readonly Configuration config;
        private PackageData packageData;
        private string staticBaseUri;
        private string defaultCollationName;
        private string defaultElementNamespace = "";
        private DecimalFormatManager decimalFormatManager;
        private bool backwardsCompatibility;
        private NamespaceResolver namespaces;

        public RetainedStaticContext(Configuration config)
        {
            // Only the configuration is set here, so package data, base URI, default collation and
            // namespaces stay null until their setters run; the engine's constructor fills in
            // defaults instead.
            this.config = config;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public PackageData getPackageData()
        {
            return packageData;
        }

        public void setPackageData(PackageData packageData)
        {
            this.packageData = packageData;
        }

        public string getStaticBaseUriString()
        {
            return staticBaseUri;
        }

        public void setStaticBaseUriString(string baseUri)
        {
            staticBaseUri = baseUri;
        }

        public string getDefaultCollationName()
        {
            return defaultCollationName;
        }

        public void setDefaultCollationName(string name)
        {
            defaultCollationName = name;
        }

        public string getDefaultElementNamespace()
        {
            return defaultElementNamespace;
        }

        public void setDefaultElementNamespace(string uri)
        {
            defaultElementNamespace = uri;
        }

        public DecimalFormatManager getDecimalFormatManager()
        {
            return decimalFormatManager;
        }

        public void setDecimalFormatManager(DecimalFormatManager manager)
        {
            decimalFormatManager = manager;
        }

        public bool isBackwardsCompatibility()
        {
            return backwardsCompatibility;
        }

        public void setBackwardsCompatibility(bool bc)
        {
            backwardsCompatibility = bc;
        }

        public void setNamespaces(NamespaceResolver resolver)
        {
            namespaces = resolver;
        }

        public string getURIForPrefix(string prefix, bool useDefault)
        {
            if (prefix.Length == 0)
            {
                return useDefault ? defaultElementNamespace : "";
            }
            return namespaces == null ? null : namespaces.getURIForPrefix(prefix, useDefault);
        }

        public IEnumerator<string> iteratePrefixes()
        {
            return namespaces == null ? new List<string>().GetEnumerator() : namespaces.iteratePrefixes();
        }
    }
}
