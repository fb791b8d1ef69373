// Plain stand-in for the core engine's PackageData class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans;
using Saxon.Hej.expr.accum;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the information about the package that contains an expression.</summary>
    public class PackageData
    {
        protected Configuration config;
        private Saxon.Api.HostLanguage hostLanguage;
        private int hostLanguageVersion;
        private bool schemaAware;
        private bool relocatable;
        private int localLicenseId = -1;
        protected KeyManager keyManager;
        private AccumulatorRegistry accumulatorRegistry;
        private readonly List<GlobalVariable> globalVariables = new List<GlobalVariable>();

        public PackageData(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public Saxon.Api.HostLanguage getHostLanguage()
        {
            return hostLanguage;
        }

        public int getHostLanguageVersion()
        {
            return hostLanguageVersion;
        }

        public void setHostLanguage(Saxon.Api.HostLanguage language, int version)
        {
            hostLanguage = language;
            hostLanguageVersion = version;
        }

        public bool isSchemaAware()
        {
            return schemaAware;
        }

        public void setSchemaAware(bool schemaAware)
        {
            this.schemaAware = schemaAware;
        }

        /// <summary>
        /// There is no setter for this flag here, so this stub always reports false; the engine's
        /// PackageData lets it be set.
        /// </summary>
        public bool isRelocatable()
        {
            return relocatable;
        }

        public int getLocalLicenseId()
        {
            return localLicenseId;
        }

        public void setLocalLicenseId(int id)
        {
            localLicenseId = id;
        }

        public KeyManager getKeyManager()
        {
            return keyManager;
        }

        /// <summary>
        /// There is no setter here, so this always returns null in the stub, whereas the engine's
        /// PackageData lets a registry be set.
        /// </summary>
        public AccumulatorRegistry getAccumulatorRegistry()
        {
            return accumulatorRegistry;
        }

        private TypeAliasManager typeAliasManager;

        /// <summary>The manager of the type aliases declared in the package, made when first asked for.</summary>
        public TypeAliasManager obtainTypeAliasManager()
        {
            if (typeAliasManager == null)
            {
                typeAliasManager = new TypeAliasManager();
            }
            return typeAliasManager;
        }

        public List<GlobalVariable> getGlobalVariableList()
        {
            return globalVariables;
        }
    }
}
