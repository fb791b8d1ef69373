// Plain stand-in for the core engine's FeatureData: only the members that src/ calls.
using System;

namespace Saxon.Hej.lib
{
    /// <summary>Describes one configuration feature: its URI, numeric code, value type and default.</summary>
    public class FeatureData
    {
        public readonly string uri;
        public readonly int code;
        public readonly Type type;
        public readonly object defaultValue;

        public FeatureData(string uri, int code, Type type, object defaultValue)
        {
            this.uri = uri;
            this.code = code;
            this.type = type;
            this.defaultValue = defaultValue;
        }
    }
}
