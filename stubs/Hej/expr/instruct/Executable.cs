// Plain stand-in for the core engine's Executable class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.functions;
using Saxon.Hej.query;
using Saxon.Hej.serialize;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a compiled query, stylesheet or schema: the configuration, the function
    /// library and the top-level package.</summary>
    public class Executable
    {
        private readonly Configuration config;
        private FunctionLibraryList functionLibrary;
        private PackageData topLevelPackage;
        private bool secondaryResult;
        private bool schemaAware;
        private GlobalContextRequirement globalContextRequirement;
        private SerializationProperties primarySerializationProperties = new SerializationProperties();
        private readonly List<PackageData> packages = new List<PackageData>();
        private readonly List<QueryModule> queryLibraryModules = new List<QueryModule>();

        public Executable(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public FunctionLibraryList getFunctionLibrary()
        {
            return functionLibrary;
        }

        public void setFunctionLibrary(FunctionLibraryList functionLibrary)
        {
            this.functionLibrary = functionLibrary;
        }

        public void setTopLevelPackage(PackageData package)
        {
            topLevelPackage = package;
            if (package != null && !packages.Contains(package))
            {
                packages.Add(package);
            }
        }

        public void setSchemaAware(bool aware)
        {
            schemaAware = aware;
        }

        public GlobalContextRequirement getGlobalContextRequirement()
        {
            // Nothing in this stub sets the requirement, so this always returns null, unlike
            // Saxon's Executable, where the compiler can record one through
            // setGlobalContextRequirement.
            return globalContextRequirement;
        }

        public SerializationProperties getPrimarySerializationProperties()
        {
            return primarySerializationProperties;
        }

        public IEnumerable<PackageData> getPackages()
        {
            return packages;
        }

        public bool createsSecondaryResult()
        {
            // No member of this stub sets secondaryResult, so this always returns false, unlike
            // Saxon's Executable, which has setCreatesSecondaryResult to record that the code
            // writes secondary results.
            return secondaryResult;
        }

        public void addQueryLibraryModule(QueryModule module)
        {
            queryLibraryModules.Add(module);
        }

        /// <summary>Binds the function calls and variable references between query modules: needs the full engine.</summary>
        public void fixupQueryModules(QueryModule main)
        {
            throw new NotSupportedException("Executable.fixupQueryModules: needs the full engine, which this stand-in does not contain");
        }
    }
}
