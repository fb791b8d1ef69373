// Plain stand-in for the core engine's s9api XsltCompiler: only the members that src/ calls.
using System;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.lib;
using Saxon.Hej.trans;

namespace Saxon.Hej.s9api
{
    /// <summary>
    /// Holds the options for compiling stylesheets. Compiling needs the full engine, which this
    /// stand-in does not contain.
    /// </summary>
    public class XsltCompiler
    {
        private readonly Processor processor;
        private readonly CompilerInfo compilerInfo;
        /// <summary>
        /// These four flags stay in this stub's fields and never reach compilerInfo, so
        /// getUnderlyingCompilerInfo does not show them; the engine's XsltCompiler passes such
        /// settings on to its CompilerInfo.
        /// </summary>
        private bool schemaAware;
        private bool assertionsEnabled;
        private bool fastCompilation;
        private bool relocatable;
        private string defaultCollation;
        private string xsltLanguageVersion = "3.0";

        public XsltCompiler(Processor processor)
        {
            this.processor = processor;
            compilerInfo = new CompilerInfo(processor.getUnderlyingConfiguration().getDefaultXsltCompilerInfo());
        }
        public CompilerInfo getUnderlyingCompilerInfo() { return compilerInfo; }
        public void setErrorReporter(ErrorReporter reporter) { compilerInfo.setErrorReporter(reporter); }
        public void setResourceResolver(JJ_ResourceResolver resolver) { compilerInfo.setResourceResolver(resolver); }
        public void setSchemaAware(bool aware) { schemaAware = aware; }
        public bool isSchemaAware() { return schemaAware; }
        public void setAssertionsEnabled(bool enabled) { assertionsEnabled = enabled; }
        public bool isAssertionsEnabled() { return assertionsEnabled; }
        public void setFastCompilation(bool fast) { fastCompilation = fast; }
        public bool isFastCompilation() { return fastCompilation; }
        public void setRelocatable(bool relocatable) { this.relocatable = relocatable; }
        public bool isRelocatable() { return relocatable; }
        public void setJustInTimeCompilation(bool jit) { compilerInfo.setJustInTimeCompilation(jit); }
        public bool isJustInTimeCompilation() { return compilerInfo.isJustInTimeCompilation(); }
        public void setTargetEdition(string edition) { compilerInfo.setTargetEdition(edition); }
        public string getTargetEdition() { return compilerInfo.getTargetEdition(); }
        public void setXsltLanguageVersion(string version) { xsltLanguageVersion = version; }
        public string getXsltLanguageVersion() { return xsltLanguageVersion; }
        /// <summary>
        /// Any URI is stored here unchecked; the engine's compiler rejects a collation it does not
        /// recognise.
        /// </summary>
        public void declareDefaultCollation(string uri) { defaultCollation = uri; }
        public string getDefaultCollation() { return defaultCollation; }

        public void clearParameters()
        {
            compilerInfo.clearParameters();
        }

        public XsltExecutable compile(Source source)
        {
            throw new NotSupportedException("Compiling a stylesheet: needs the full engine, which this stand-in does not contain");
        }

        public XsltPackage compilePackage(Source source)
        {
            throw new NotSupportedException("Compiling a stylesheet package: needs the full engine, which this stand-in does not contain");
        }

        public XsltPackage loadLibraryPackage(Uri location)
        {
            throw new NotSupportedException("Loading a compiled package: needs the full engine, which this stand-in does not contain");
        }
    }
}
