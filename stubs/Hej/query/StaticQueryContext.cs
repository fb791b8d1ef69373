// Plain stand-in for the core engine's StaticQueryContext (settings for compiling queries): only the members that src/ uses.
using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.type;

namespace Saxon.Hej.query
{
    /// <summary>
    /// The settings used to compile queries: base URI, error reporter, schema awareness, required context
    /// item type and the like. Compiling XQuery is engine work.
    /// </summary>
    public class StaticQueryContext
    {
        private readonly Configuration config;
        private string baseURI;
        private ErrorReporter errorReporter;
        private bool schemaAware;
        private bool updating;
        private ItemType requiredContextItemType = AnyItemType.getInstance();
        private CodeInjector codeInjector;
        private string defaultElementNamespace = "";
        private int constructionMode = Validation.PRESERVE;
        private int revalidationMode = Validation.LAX;
        private bool inheritNamespaces = true;
        private bool preserveNamespaces = true;

        public StaticQueryContext(Configuration config) : this(config, true)
        {
        }

        public StaticQueryContext(Configuration config, bool initialize)
        {
            this.config = config;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        /// <summary>Copy the settings of another context into this one.</summary>
        public virtual void copyFrom(StaticQueryContext c)
        {
            baseURI = c.baseURI;
            errorReporter = c.errorReporter;
            schemaAware = c.schemaAware;
            updating = c.updating;
            requiredContextItemType = c.requiredContextItemType;
            codeInjector = c.codeInjector;
            defaultElementNamespace = c.defaultElementNamespace;
            constructionMode = c.constructionMode;
            revalidationMode = c.revalidationMode;
            inheritNamespaces = c.inheritNamespaces;
            preserveNamespaces = c.preserveNamespaces;
        }

        public void setBaseURI(string baseURI)
        {
            this.baseURI = baseURI;
        }

        public string getBaseURI()
        {
            return baseURI;
        }

        public void setErrorReporter(ErrorReporter reporter)
        {
            errorReporter = reporter;
        }

        public virtual void setSchemaAware(bool aware)
        {
            schemaAware = aware;
        }

        public virtual bool isSchemaAware()
        {
            return schemaAware;
        }

        /// <summary>Ask for streamed execution; this edition has no streaming, so asking for it fails.</summary>
        public virtual void setStreaming(bool option)
        {
            if (option)
            {
                throw new NotSupportedException("streamed XQuery: needs the full engine, which this stand-in does not contain");
            }
        }

        public virtual bool isStreaming()
        {
            return false;
        }

        public bool isUpdating()
        {
            return updating;
        }

        public void setRequiredContextItemType(ItemType type)
        {
            requiredContextItemType = type;
        }

        public CodeInjector getCodeInjector()
        {
            return codeInjector;
        }

        public string getDefaultElementNamespace()
        {
            return defaultElementNamespace;
        }

        public int getConstructionMode()
        {
            return constructionMode;
        }

        public int getRevalidationMode()
        {
            return revalidationMode;
        }

        public bool isInheritNamespaces()
        {
            return inheritNamespaces;
        }

        public bool isPreserveNamespaces()
        {
            return preserveNamespaces;
        }

        /// <summary>Make an executable to hold a compiled query or library.</summary>
        public Executable makeExecutable()
        {
            Executable executable = new Executable(config);
            executable.setSchemaAware(schemaAware);
            return executable;
        }

        /// <summary>Compile a query.</summary>
        public XQueryExpression compileQuery(string query)
        {
            throw new NotSupportedException("XQuery compilation: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Compile a library module so that later queries can import it.</summary>
        public virtual void compileLibrary(string query)
        {
            throw new NotSupportedException("XQuery compilation: needs the full engine, which this stand-in does not contain");
        }

        public virtual void compileLibrary(TextReader source)
        {
            compileLibrary(source.ReadToEnd());
        }

        public virtual void compileLibrary(Stream source, string encoding)
        {
            compileLibrary(QueryReader.readInputStream(source, encoding, config.getValidCharacterChecker()));
        }

        /// <summary>The compiled library module with this namespace, or null.</summary>
        public virtual QueryLibrary getCompiledLibrary(string @namespace)
        {
            return null;
        }

        public virtual IEnumerable<QueryLibrary> getCompiledLibraries()
        {
            return new List<QueryLibrary>();
        }

        /// <summary>The library of extension functions available to queries (none in this edition).</summary>
        public virtual FunctionLibrary getExtensionFunctionLibrary()
        {
            return null;
        }
    }
}
