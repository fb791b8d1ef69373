// Plain stand-in for the core engine's CompilerInfo: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.query;

namespace Saxon.Hej.trans
{
    /// <summary>The options used when compiling a stylesheet.</summary>
    public class CompilerInfo
    {
        private readonly Configuration config;
        private OptimizerOptions optimizerOptions;
        private ErrorReporter errorReporter;
        private JJ_ResourceResolver resourceResolver;
        private CodeInjector codeInjector;
        private string targetEdition;
        private bool generateByteCode;
        private bool justInTimeCompilation;
        private readonly List<QueryLibrary> queryLibraries = new List<QueryLibrary>();
        private Saxon.Hej.trans.packages.PackageLibrary packageLibrary = new Saxon.Hej.trans.packages.PackageLibrary();

        public CompilerInfo(Configuration config)
        {
            this.config = config;
            targetEdition = config.getEditionCode();
        }

        /// <summary>Copies all the options of another CompilerInfo.</summary>
        public CompilerInfo(CompilerInfo info)
        {
            // Static parameters set with setParameter are not copied here, because the new object
            // starts with an empty table. The engine's copy carries them over.
            config = info.config;
            optimizerOptions = info.optimizerOptions;
            errorReporter = info.errorReporter;
            resourceResolver = info.resourceResolver;
            codeInjector = info.codeInjector;
            targetEdition = info.targetEdition;
            generateByteCode = info.generateByteCode;
            justInTimeCompilation = info.justInTimeCompilation;
            queryLibraries.AddRange(info.queryLibraries);
            packageLibrary = info.packageLibrary;
        }

        public void setOptimizerOptions(OptimizerOptions options)
        {
            optimizerOptions = options;
        }

        public void setErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
        }

        public ErrorReporter getErrorReporter()
        {
            return errorReporter;
        }

        public void setResourceResolver(JJ_ResourceResolver resolver)
        {
            resourceResolver = resolver;
        }

        public CodeInjector getCodeInjector()
        {
            return codeInjector;
        }

        public void setTargetEdition(string edition)
        {
            targetEdition = edition;
        }

        public string getTargetEdition()
        {
            return targetEdition;
        }

        public void setGenerateByteCode(bool generate)
        {
            generateByteCode = generate;
        }

        public void setJustInTimeCompilation(bool jit)
        {
            justInTimeCompilation = jit;
        }

        public bool isJustInTimeCompilation()
        {
            return justInTimeCompilation;
        }

        public Saxon.Hej.trans.packages.PackageLibrary getPackageLibrary()
        {
            return packageLibrary;
        }

        private readonly Dictionary<Saxon.Hej.om.StructuredQName, Saxon.Hej.om.GroundedValue> parameters =
            new Dictionary<Saxon.Hej.om.StructuredQName, Saxon.Hej.om.GroundedValue>();

        /// <summary>Sets a static parameter of the stylesheet (null removes it).</summary>
        public void setParameter(Saxon.Hej.om.StructuredQName name, Saxon.Hej.om.GroundedValue value)
        {
            if (value == null)
            {
                parameters.Remove(name);
            }
            else
            {
                parameters[name] = value;
            }
        }

        public void clearParameters()
        {
            parameters.Clear();
        }

        public IEnumerable<QueryLibrary> getQueryLibraries()
        {
            return queryLibraries;
        }
    }
}
