// Plain stand-in for the core engine's FunctionStreamability: only the members that src/ calls.

namespace Saxon.Hej.trans
{
    /// <summary>The declared streamability category of a stylesheet function.</summary>
    public sealed class FunctionStreamability
    {
        public enum InnerEnum
        {
            UNCLASSIFIED,
            ABSORBING,
            INSPECTION,
            FILTER,
            SHALLOW_DESCENT,
            DEEP_DESCENT,
            ASCENT
        }

        public static readonly FunctionStreamability UNCLASSIFIED = new FunctionStreamability("unclassified", InnerEnum.UNCLASSIFIED);
        /// <summary>
        /// No INSPECTION instance is declared, although InnerEnum lists it. The engine's class also
        /// has an inspection category, so code here cannot get that category from this stub.
        /// </summary>
        public static readonly FunctionStreamability ABSORBING = new FunctionStreamability("absorbing", InnerEnum.ABSORBING);
        public static readonly FunctionStreamability FILTER = new FunctionStreamability("filter", InnerEnum.FILTER);
        public static readonly FunctionStreamability SHALLOW_DESCENT = new FunctionStreamability("shallow-descent", InnerEnum.SHALLOW_DESCENT);
        public static readonly FunctionStreamability DEEP_DESCENT = new FunctionStreamability("deep-descent", InnerEnum.DEEP_DESCENT);
        public static readonly FunctionStreamability ASCENT = new FunctionStreamability("ascent", InnerEnum.ASCENT);

        public readonly string streamabilityStr;
        public readonly InnerEnum innerEnumValue;

        private FunctionStreamability(string name, InnerEnum value)
        {
            streamabilityStr = name;
            innerEnumValue = value;
        }

        /// <summary>True for every category except unclassified.</summary>
        public bool isStreaming()
        {
            return this != UNCLASSIFIED;
        }

        public override string ToString()
        {
            return streamabilityStr;
        }
    }
}
