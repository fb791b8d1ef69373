// Plain stand-in for the core engine's FeatureCode: only the members that src/ calls.

namespace Saxon.Hej.lib
{
    /// <summary>
    /// Numeric codes of the configuration features known to this stand-in. Codes 22
    /// (disableXslEvaluate) and 37 (licenseFileLocation) are the ones src/config uses as literals.
    /// </summary>
    public static class FeatureCode
    {
        public const int ALLOW_EXTERNAL_FUNCTIONS = 1;
        public const int ALLOW_MULTITHREADING = 2;
        public const int ALLOW_UNRESOLVED_SCHEMA_COMPONENTS = 3;
        public const int ASSERTIONS_CAN_SEE_COMMENTS = 4;
        public const int DEBUG_BYTE_CODE_DIR = 5;
        public const int DTD_VALIDATION = 6;
        public const int DTD_VALIDATION_RECOVERABLE = 7;
        public const int EXPATH_FILE_DELETE_TEMPORARY_FILES = 8;
        public const int GENERATE_BYTE_CODE = 9;
        public const int IMPLICIT_SCHEMA_IMPORTS = 10;
        public const int MAX_COMPILED_CLASSES = 11;
        public const int MULTIPLE_SCHEMA_IMPORTS = 12;
        public const int OCCURRENCE_LIMITS = 13;
        public const int OPTIMIZATION_LEVEL = 14;
        public const int RESULT_DOCUMENT_THREADS = 15;
        public const int SCHEMA_URI_RESOLVER = 16;
        public const int SCHEMA_URI_RESOLVER_CLASS = 17;
        public const int SCHEMA_VALIDATION_MODE = 18;
        public const int STREAMABILITY = 19;
        public const int STREAMING_FALLBACK = 20;
        public const int STRICT_STREAMABILITY = 21;
        public const int DISABLE_XSL_EVALUATE = 22;
        public const int SUPPRESS_EVALUATION_EXPIRY_WARNING = 23;
        public const int THRESHOLD_FOR_COMPILING_TYPES = 24;
        public const int THRESHOLD_FOR_FUNCTION_INLINING = 25;
        public const int THRESHOLD_FOR_HOTSPOT_BYTE_CODE = 26;
        public const int TIMING = 27;
        public const int TRACE_OPTIMIZER_DECISIONS = 28;
        public const int USE_XSI_SCHEMA_LOCATION = 29;
        public const int VALIDATION_WARNINGS = 30;
        public const int XPATH_VERSION_FOR_XSD = 31;
        public const int XSD_VERSION = 32;
        public const int VALIDATION_COMMENTS = 33;
        public const int LICENSE_FILE_LOCATION = 37;
    }
}
