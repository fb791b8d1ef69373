// Plain stand-in for the core engine's stylesheet Compilation: only the members that src/ uses.
using System;
using Saxon.Hej.trans;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.style
{
    /// <summary>
    /// One compilation of a stylesheet package: it keeps the configuration, the compiler settings, the
    /// package being built and its principal module. Compiling XSLT is engine work.
    /// </summary>
    public class Compilation
    {
        private readonly Configuration config;
        private readonly CompilerInfo compilerInfo;
        private StylesheetPackage packageData;
        private PrincipalStylesheetModule principalStylesheetModule;
        private bool fallbackToNonStreaming;

        /// <summary>Compile a stylesheet that is a package on its own (no xsl:use-package).</summary>
        public static PreparedStylesheet compileSingletonPackage(Configuration config, CompilerInfo compilerInfo, Source source)
        {
            throw new NotSupportedException("XSLT compilation: needs the full engine, which this stand-in does not contain");
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public CompilerInfo getCompilerInfo()
        {
            return compilerInfo;
        }

        public StylesheetPackage getPackageData()
        {
            return packageData;
        }

        public PrincipalStylesheetModule getPrincipalStylesheetModule()
        {
            return principalStylesheetModule;
        }

        /// <summary>Ask for the stylesheet to be compiled without streaming where streaming is not possible.</summary>
        public void setFallbackToNonStreaming(bool fallback)
        {
            fallbackToNonStreaming = fallback;
        }
    }
}
