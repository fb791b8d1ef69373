// Plain stand-in for the core engine's SaxonOutputKeys: only the members that src/ calls.
using Saxon.Ejava.util;

namespace Saxon.Hej.lib
{
    /// <summary>Names of serialization properties beyond the standard output keys, and tests on them.</summary>
    public static class SaxonOutputKeys
    {
        /// <summary>The html-version serialization parameter.</summary>
        public const string HTML_VERSION = "html-version";

        /// <summary>True if the HTML version asked for (html-version, else version) is 5.</summary>
        public static bool isHtmlVersion5(Properties properties)
        {
            string v = properties.getProperty(HTML_VERSION) ?? properties.getProperty("version");
            return v != null && v.Trim().StartsWith("5");
        }

        /// <summary>True if XHTML output is asked to follow HTML5 (html-version 5).</summary>
        public static bool isXhtmlHtmlVersion5(Properties properties)
        {
            string v = properties.getProperty(HTML_VERSION);
            return v != null && v.Trim().StartsWith("5");
        }
    }
}
