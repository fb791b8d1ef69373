// Plain stand-in for the core engine's StylesheetPackage (a compiled stylesheet package): only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Ejava.util;

namespace Saxon.Hej.style
{
    /// <summary>
    /// A compiled stylesheet package: its name and version, its components, modes, function library,
    /// output definitions and the packages it uses. Export (writing the package out) is engine work.
    /// </summary>
    public class StylesheetPackage : PackageData
    {
        private string packageName;
        private string packageVersion;
        private bool implicitPackage = true;
        private bool declaredModes;
        private bool stripsTypeAnnotations;
        private Mode defaultMode;
        private RuleManager ruleManager;
        private FunctionLibraryList functionLibrary;
        private readonly List<StylesheetPackage> usedPackages = new List<StylesheetPackage>();
        private readonly Dictionary<SymbolicName, Component> componentIndex = new Dictionary<SymbolicName, Component>();
        private CharacterMapIndex characterMapIndex = new CharacterMapIndex();
        private DecimalFormatManager decimalFormatManager;
        private bool fallbackToNonStreaming;
        private bool justInTimeCompilation;

        protected GlobalContextRequirement globalContextRequirement;
        protected readonly List<Component> hiddenComponents = new List<Component>();
        protected readonly Dictionary<SymbolicName, Component> overriddenComponents = new Dictionary<SymbolicName, Component>();
        protected SpaceStrippingRule stripperRules;
        protected Properties defaultOutputProperties;
        protected readonly Dictionary<StructuredQName, Properties> namedOutputProperties = new Dictionary<StructuredQName, Properties>();
        protected readonly HashSet<string> schemaIndex = new HashSet<string>();

        public StylesheetPackage(Configuration config) : base(config)
        {
        }

        public string getPackageName()
        {
            return packageName;
        }

        public string getPackageVersion()
        {
            return packageVersion;
        }

        public bool isImplicitPackage()
        {
            return implicitPackage;
        }

        public bool isDeclaredModes()
        {
            return declaredModes;
        }

        public bool isStripsTypeAnnotations()
        {
            return stripsTypeAnnotations;
        }

        public Mode getDefaultMode()
        {
            return defaultMode;
        }

        public RuleManager getRuleManager()
        {
            return ruleManager;
        }

        public FunctionLibraryList getFunctionLibrary()
        {
            return functionLibrary;
        }

        public IList<StylesheetPackage> getUsedPackages()
        {
            return usedPackages;
        }

        /// <summary>The components of the package, by symbolic name.</summary>
        public IDictionary<SymbolicName, Component> getComponentIndex()
        {
            return componentIndex;
        }

        /// <summary>The serialization properties of a named xsl:output, or null.</summary>
        public Properties getNamedOutputProperties(StructuredQName name)
        {
            namedOutputProperties.TryGetValue(name, out Properties p);
            return p;
        }

        public CharacterMapIndex getCharacterMapIndex()
        {
            return characterMapIndex;
        }

        public DecimalFormatManager getDecimalFormatManager()
        {
            return decimalFormatManager;
        }

        public SpaceStrippingRule getSpaceStrippingRule()
        {
            return stripperRules;
        }

        /// <summary>The namespaces of the schemas imported by the package.</summary>
        public ISet<string> getSchemaNamespaces()
        {
            return schemaIndex;
        }

        public virtual void setFallbackToNonStreaming()
        {
            fallbackToNonStreaming = true;
        }

        public virtual bool isFallbackToNonStreaming()
        {
            return fallbackToNonStreaming;
        }

        public virtual bool isJustInTimeCompilation()
        {
            return justInTimeCompilation;
        }

        public virtual void setJustInTimeCompilation(bool justInTimeCompilation)
        {
            this.justInTimeCompilation = justInTimeCompilation;
        }

        /// <summary>Note that the package cannot be exported, and why.</summary>
        public virtual void markNonExportable(string message, string errorCode)
        {
        }

        /// <summary>Add the libraries of the interactive XSLT extension functions (none in this edition).</summary>
        protected internal virtual void addIxslFunctionLibrary(FunctionLibraryList functionLibrary)
        {
        }

        /// <summary>Write the package out in export format.</summary>
        public virtual void export(ExpressionPresenter presenter)
        {
            throw new NotSupportedException("package export: needs the full engine, which this stand-in does not contain");
        }
    }
}
