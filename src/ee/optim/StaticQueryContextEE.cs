using Configuration = Saxon.Hej.Configuration;
using StaticQueryContextPE = Saxon.Eej.expr.StaticQueryContextPE;
using EnterpriseConfiguration = Saxon.Eej.config.EnterpriseConfiguration;
using ProfessionalConfiguration = Saxon.Eej.config.ProfessionalConfiguration;
using Executable = Saxon.Hej.expr.instruct.Executable;
using FunctionLibraryList = Saxon.Hej.functions.FunctionLibraryList;
using ConcurrentDictionary = System.Collections.Concurrent.ConcurrentDictionary<object, object>;
using IDictionary = System.Collections.Generic.IDictionary<object, object>;
using ExecutableFunctionLibrary = Saxon.Hej.functions.ExecutableFunctionLibrary;
using StringBuilder = Saxon.Ejava.lang.StringBuilder;
using NodeKindTest = Saxon.Hej.pattern.NodeKindTest;
using QueryLibrary = Saxon.Hej.query.QueryLibrary;
using QueryLibraryImpl = Saxon.Eej.expr.QueryLibraryImpl;
using QueryReader = Saxon.Hej.query.QueryReader;
using StaticQueryContext = Saxon.Hej.query.StaticQueryContext;
using XPathException = Saxon.Hej.trans.XPathException;
using XQueryParser = Saxon.Hej.query.XQueryParser;
using Item = Saxon.Hej.om.Item;
using MapUtils = Saxon.Impl.Helpers.MapUtils;
using TextReader = System.IO.TextReader;
using UncheckedXPathException = Saxon.Hej.trans.UncheckedXPathException;

namespace Saxon.Eej.ee.optim {

    /// <summary>
    /// This subclass of StaticQueryContext provides additional services available
    /// in the enterprise edition: currently, support for streaming
    /// </summary>
    public class StaticQueryContextEE : StaticQueryContextPE {

        private bool schemaAware = false;
        private bool streaming = false;

        /// <summary>
        /// Keyed by module namespace; compiling a second module with the same namespace replaces
        /// the earlier entry in this map.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<string, QueryLibrary> compiledLibraries = new System.Collections.Concurrent.ConcurrentDictionary<string, QueryLibrary>();

        /// <summary> Create a StaticQueryContext </summary>
        /// <param name="config">The Configuration</param>
        public StaticQueryContextEE(Configuration config)
                : base(config) {
        }

        /// <summary>
        /// Create a StaticQueryContext with no preloading.
        /// </summary>
        /// <param name="config">The Configuration for the Processor</param>
        /// <param name="initialize">Supply false to prevent any initialization of the context</param>
        public StaticQueryContextEE(EnterpriseConfiguration config, bool initialize)
                : base(config, initialize) {
        }

        /// <summary>
        /// Copy the contents of a StaticQueryContext to another.
        /// This "shallow copy" copies the array object references
        /// for the name pools and namespace contexts, so the array contents should be individually
        /// replaced with copied versions if they are to be allowed to vary without disturbing
        /// the original object.
        /// </summary>
        /// <param name="c">the target StaticQueryContext</param>

        public override void copyFrom(StaticQueryContext c) {
            // The edition-specific flags are copied only when the source is also an enterprise
            // context; otherwise they keep their current values.
            base.copyFrom(c);
            if (c is StaticQueryContextEE) {
                schemaAware = ((StaticQueryContextEE)c).schemaAware;
                streaming = ((StaticQueryContextEE)c).streaming;
            }
        }

        /// <summary> Say whether the query is to be schema-aware, or a streaming query
        /// </summary>
        /// <param name="aware">true if the query can process typed data</param>
        public override void setSchemaAware(bool aware) {
            // The license check runs before the flag is set, so if it throws, the flag keeps its
            // previous value. Switching schema awareness off needs no license.
            if (aware) {
                getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XQUERY, "schema-awareness", -1);
            }
            schemaAware = aware;
        }

        /// <summary> Ask whether the query is schema-aware (for example, whether typed nodes can
        /// appear as input). This method is called by the system when a query is run; it
        /// should not be called by the user.
        /// </summary>
        /// <returns>true if the query is permitted to handle typed nodes and atomic values</returns>
        public override bool isSchemaAware() {
            return schemaAware;
        }

        /// <summary> Say whether the query is to be run in streaming mode (which means it must be
        /// schema-aware).
        /// </summary>
        /// <param name="option">true if the query must be executed in streaming mode</param>
        public override void setStreaming(bool option) {
            // Unlike setSchemaAware, the flag is set before the license check, so a failed check
            // leaves streaming already recorded as true.
            streaming = option;
            if (option) {
                getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XQUERY, "streaming", -1);
                // A streamed query must take a document node as its context item.
                setRequiredContextItemType(NodeKindTest.DOCUMENT);
            }
        }

        /// <summary> Ask whether the query is to be run in streaming mode.</summary>
        /// <returns>true if streaming was requested.</returns>
        public override bool isStreaming() {
            return streaming;
        }


        /// <summary>
        /// Compiles a library module on its own executable and registers it by namespace, so that
        /// later queries can import it.
        /// </summary>
        public override void compileLibrary(string query) {
            try {
                Configuration config = getConfiguration();
                Executable exec = makeExecutable();
                FunctionLibraryList libList = new FunctionLibraryList();
                libList.addFunctionLibrary(new ExecutableFunctionLibrary(config));
                exec.setFunctionLibrary(libList);
                // Both the parser and the library module use this context's updating mode and code
                // injector, so they behave as they would for a main query compiled from the same
                // context.
                XQueryParser parser = (XQueryParser)config.newExpressionParser("XQ", isUpdating(), Configuration.XQUERY);
                if (getCodeInjector() != null) {
                    parser.setCodeInjector(getCodeInjector());
                }
                QueryLibrary staticContext = (QueryLibrary)new QueryLibraryImpl(this);
                exec.setTopLevelPackage(staticContext.getPackageData());
                staticContext.setExecutable(exec);
                staticContext.setIsMainModule(false);
                parser.parseLibraryModule(query, staticContext);
                // Calls and variable references left unresolved during parsing are bound here,
                // before the module is registered.
                staticContext.bindUnboundFunctionCalls();
                staticContext.bindUnboundVariables(); // must be done manually for the compileLibrary() interface
                // The module is registered before the executable's query modules are fixed up.
                MapUtils.Put(compiledLibraries, staticContext.getModuleNamespace(), staticContext);
                exec.fixupQueryModules(staticContext);
                exec.addQueryLibraryModule(staticContext);
            } catch (UncheckedXPathException e) {
                // Unchecked exceptions raised during compilation are rethrown as the checked
                // XPathException they wrap.
                throw e.getXPathException();
            }
        }

        public override void compileLibrary(TextReader source) {
            // read the entire source into a string
            char[] buffer = new char[4096];
            StringBuilder queryStr = new StringBuilder(4096);
            while (true) {
                // Read returns 0 only at end of input, so a short read does not end the loop
                // early.
                int charsRead = source.Read(buffer);
                if (isFinished(charsRead)) {
                    break;
                }
                queryStr.append(buffer, 0, charsRead);
            }
            compileLibrary(queryStr.ToString());
        }

        private bool isFinished(int indicator) {
            return indicator == 0;
        }

        public override void compileLibrary(System.IO.Stream source, string encoding) {
            string query = QueryReader.readInputStream(
                    source, encoding, getConfiguration().getValidCharacterChecker());
            compileLibrary(query);
        }

        public override QueryLibrary getCompiledLibrary(string @namespace) {
            return MapUtils.Get(compiledLibraries, @namespace);
        }

        public override System.Collections.Generic.IEnumerable<QueryLibrary> getCompiledLibraries() {
            return compiledLibraries.Values;
        }
    }

}
