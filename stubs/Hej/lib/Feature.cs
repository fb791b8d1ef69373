// Plain stand-in for the core engine's Feature: only the members that src/ calls.

namespace Saxon.Hej.lib
{
    /// <summary>
    /// A typed handle on a configuration feature; the type parameter is the type of its value.
    /// The static members are the features that src/ names.
    /// </summary>
    public class Feature<T>
    {
        public readonly string name;
        public readonly int code;

        internal Feature(int code)
        {
            FeatureData data = FeatureIndex.getData(code);
            this.code = code;
            name = data.uri;
        }

        public FeatureData getData()
        {
            return FeatureIndex.getData(code);
        }

        public static readonly Feature<bool> ALLOW_EXTERNAL_FUNCTIONS = new Feature<bool>(FeatureCode.ALLOW_EXTERNAL_FUNCTIONS);
        public static readonly Feature<bool> ALLOW_MULTITHREADING = new Feature<bool>(FeatureCode.ALLOW_MULTITHREADING);
        public static readonly Feature<bool> ALLOW_UNRESOLVED_SCHEMA_COMPONENTS = new Feature<bool>(FeatureCode.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS);
        public static readonly Feature<bool> ASSERTIONS_CAN_SEE_COMMENTS = new Feature<bool>(FeatureCode.ASSERTIONS_CAN_SEE_COMMENTS);
        public static readonly Feature<bool> DTD_VALIDATION = new Feature<bool>(FeatureCode.DTD_VALIDATION);
        public static readonly Feature<bool> DTD_VALIDATION_RECOVERABLE = new Feature<bool>(FeatureCode.DTD_VALIDATION_RECOVERABLE);
        public static readonly Feature<bool> EXPATH_FILE_DELETE_TEMPORARY_FILES = new Feature<bool>(FeatureCode.EXPATH_FILE_DELETE_TEMPORARY_FILES);
        public static readonly Feature<bool> GENERATE_BYTE_CODE = new Feature<bool>(FeatureCode.GENERATE_BYTE_CODE);
        public static readonly Feature<bool> IMPLICIT_SCHEMA_IMPORTS = new Feature<bool>(FeatureCode.IMPLICIT_SCHEMA_IMPORTS);
        public static readonly Feature<bool> MULTIPLE_SCHEMA_IMPORTS = new Feature<bool>(FeatureCode.MULTIPLE_SCHEMA_IMPORTS);
        public static readonly Feature<string> OPTIMIZATION_LEVEL = new Feature<string>(FeatureCode.OPTIMIZATION_LEVEL);
        public static readonly Feature<string> SCHEMA_VALIDATION_MODE = new Feature<string>(FeatureCode.SCHEMA_VALIDATION_MODE);
        public static readonly Feature<string> STREAMABILITY = new Feature<string>(FeatureCode.STREAMABILITY);
        public static readonly Feature<bool> STREAMING_FALLBACK = new Feature<bool>(FeatureCode.STREAMING_FALLBACK);
        public static readonly Feature<bool> STRICT_STREAMABILITY = new Feature<bool>(FeatureCode.STRICT_STREAMABILITY);
        public static readonly Feature<bool> SUPPRESS_EVALUATION_EXPIRY_WARNING = new Feature<bool>(FeatureCode.SUPPRESS_EVALUATION_EXPIRY_WARNING);
        public static readonly Feature<int> THRESHOLD_FOR_FUNCTION_INLINING = new Feature<int>(FeatureCode.THRESHOLD_FOR_FUNCTION_INLINING);
        public static readonly Feature<bool> TIMING = new Feature<bool>(FeatureCode.TIMING);
        public static readonly Feature<bool> TRACE_OPTIMIZER_DECISIONS = new Feature<bool>(FeatureCode.TRACE_OPTIMIZER_DECISIONS);
        public static readonly Feature<bool> USE_XSI_SCHEMA_LOCATION = new Feature<bool>(FeatureCode.USE_XSI_SCHEMA_LOCATION);
        public static readonly Feature<bool> VALIDATION_WARNINGS = new Feature<bool>(FeatureCode.VALIDATION_WARNINGS);
        public static readonly Feature<int> XPATH_VERSION_FOR_XSD = new Feature<int>(FeatureCode.XPATH_VERSION_FOR_XSD);
        public static readonly Feature<string> XSD_VERSION = new Feature<string>(FeatureCode.XSD_VERSION);
        public static readonly Feature<string> LICENSE_FILE_LOCATION = new Feature<string>(FeatureCode.LICENSE_FILE_LOCATION);
    }
}
