// Plain stand-in for the core engine's FeatureIndex: only the members that src/ calls.
using System.Collections.Generic;

namespace Saxon.Hej.lib
{
    /// <summary>Looks up feature descriptions by code or by URI.</summary>
    public static class FeatureIndex
    {
        private static readonly Dictionary<int, FeatureData> byCode = new Dictionary<int, FeatureData>();
        private static readonly Dictionary<string, FeatureData> byName = new Dictionary<string, FeatureData>();

        /// <summary>
        /// Only the features listed here are registered, so getData returns null for the URI or
        /// code of any other feature, while the engine's own index covers every feature it defines.
        /// </summary>
        static FeatureIndex()
        {
            register(new FeatureData("http://saxon.sf.net/feature/allowExternalFunctions", FeatureCode.ALLOW_EXTERNAL_FUNCTIONS, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/allow-multithreading", FeatureCode.ALLOW_MULTITHREADING, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/allowUnresolvedSchemaComponents", FeatureCode.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/assertionsCanSeeComments", FeatureCode.ASSERTIONS_CAN_SEE_COMMENTS, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/debugByteCodeDir", FeatureCode.DEBUG_BYTE_CODE_DIR, typeof(string), null));
            register(new FeatureData("http://saxon.sf.net/feature/dtdValidation", FeatureCode.DTD_VALIDATION, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/dtdValidationRecoverable", FeatureCode.DTD_VALIDATION_RECOVERABLE, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/expathFileDeleteTemporaryFiles", FeatureCode.EXPATH_FILE_DELETE_TEMPORARY_FILES, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/generateByteCode", FeatureCode.GENERATE_BYTE_CODE, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/implicitSchemaImports", FeatureCode.IMPLICIT_SCHEMA_IMPORTS, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/maxCompiledClasses", FeatureCode.MAX_COMPILED_CLASSES, typeof(int), null));
            register(new FeatureData("http://saxon.sf.net/feature/multipleSchemaImports", FeatureCode.MULTIPLE_SCHEMA_IMPORTS, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/occurrenceLimits", FeatureCode.OCCURRENCE_LIMITS, typeof(string), null));
            register(new FeatureData("http://saxon.sf.net/feature/optimizationLevel", FeatureCode.OPTIMIZATION_LEVEL, typeof(string), null));
            register(new FeatureData("http://saxon.sf.net/feature/resultDocumentThreads", FeatureCode.RESULT_DOCUMENT_THREADS, typeof(int), null));
            register(new FeatureData("http://saxon.sf.net/feature/schemaUriResolver", FeatureCode.SCHEMA_URI_RESOLVER, typeof(object), null));
            register(new FeatureData("http://saxon.sf.net/feature/schemaUriResolverClass", FeatureCode.SCHEMA_URI_RESOLVER_CLASS, typeof(string), null));
            register(new FeatureData("http://saxon.sf.net/feature/schemaValidationMode", FeatureCode.SCHEMA_VALIDATION_MODE, typeof(string), null));
            register(new FeatureData("http://saxon.sf.net/feature/streamability", FeatureCode.STREAMABILITY, typeof(string), null));
            register(new FeatureData("http://saxon.sf.net/feature/streamingFallback", FeatureCode.STREAMING_FALLBACK, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/strictStreamability", FeatureCode.STRICT_STREAMABILITY, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/disableXslEvaluate", FeatureCode.DISABLE_XSL_EVALUATE, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/suppressEvaluationExpiryWarning", FeatureCode.SUPPRESS_EVALUATION_EXPIRY_WARNING, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/thresholdForCompilingTypes", FeatureCode.THRESHOLD_FOR_COMPILING_TYPES, typeof(int), null));
            register(new FeatureData("http://saxon.sf.net/feature/thresholdForFunctionInlining", FeatureCode.THRESHOLD_FOR_FUNCTION_INLINING, typeof(int), null));
            register(new FeatureData("http://saxon.sf.net/feature/thresholdForHotspotByteCode", FeatureCode.THRESHOLD_FOR_HOTSPOT_BYTE_CODE, typeof(int), null));
            register(new FeatureData("http://saxon.sf.net/feature/timing", FeatureCode.TIMING, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/traceOptimizerDecisions", FeatureCode.TRACE_OPTIMIZER_DECISIONS, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/useXsiSchemaLocation", FeatureCode.USE_XSI_SCHEMA_LOCATION, typeof(bool), true));
            register(new FeatureData("http://saxon.sf.net/feature/validationWarnings", FeatureCode.VALIDATION_WARNINGS, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/validationComments", FeatureCode.VALIDATION_COMMENTS, typeof(bool), false));
            register(new FeatureData("http://saxon.sf.net/feature/xpathVersionForXsd", FeatureCode.XPATH_VERSION_FOR_XSD, typeof(int), null));
            register(new FeatureData("http://saxon.sf.net/feature/xsdVersion", FeatureCode.XSD_VERSION, typeof(string), null));
            register(new FeatureData("http://saxon.sf.net/feature/licenseFileLocation", FeatureCode.LICENSE_FILE_LOCATION, typeof(string), null));
        }

        private static void register(FeatureData data)
        {
            byCode[data.code] = data;
            byName[data.uri] = data;
        }

        public static FeatureData getData(int code)
        {
            return byCode.TryGetValue(code, out FeatureData d) ? d : null;
        }

        public static FeatureData getData(string uri)
        {
            return byName.TryGetValue(uri, out FeatureData d) ? d : null;
        }
    }
}
