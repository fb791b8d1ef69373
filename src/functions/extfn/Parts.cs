using System.Text.RegularExpressions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Splits a URI into its components for saxon:analyze-uri, following the generic syntax of
    /// RFC 3986 (no resolution, normalization or unescaping is done). The map has an entry for
    /// each component that is present: scheme, authority, userinfo, host, port (an integer),
    /// path (always present, possibly empty), query and fragment.
    /// </summary>
    public static class Parts
    {
        // RFC 3986, appendix B
        private static readonly Regex uriPattern =
            new Regex(@"^(?:([^:/?#]+):)?(?://([^/?#]*))?([^?#]*)(?:\?([^#]*))?(?:#(.*))?$", RegexOptions.Singleline);

        private static readonly Regex authorityPattern =
            new Regex(@"^(?:([^@]*)@)?(\[[^\]]*\]|[^:]*)(?::([0-9]*))?$", RegexOptions.Singleline);

        public static MapItem uriComponents(string uri)
        {
            DictionaryMap map = new DictionaryMap();
            Match m = uriPattern.Match(uri);
            if (m.Groups[1].Success)
            {
                map.initialPut("scheme", new StringValue(m.Groups[1].Value));
            }
            if (m.Groups[2].Success)
            {
                string authority = m.Groups[2].Value;
                map.initialPut("authority", new StringValue(authority));
                Match a = authorityPattern.Match(authority);
                if (a.Success)
                {
                    if (a.Groups[1].Success)
                    {
                        map.initialPut("userinfo", new StringValue(a.Groups[1].Value));
                    }
                    map.initialPut("host", new StringValue(a.Groups[2].Value));
                    if (a.Groups[3].Success && a.Groups[3].Value.Length > 0)
                    {
                        map.initialPut("port", IntegerValue.makeIntegerValue(System.Numerics.BigInteger.Parse(a.Groups[3].Value)));
                    }
                }
            }
            map.initialPut("path", new StringValue(m.Groups[3].Value));
            if (m.Groups[4].Success)
            {
                map.initialPut("query", new StringValue(m.Groups[4].Value));
            }
            if (m.Groups[5].Success)
            {
                map.initialPut("fragment", new StringValue(m.Groups[5].Value));
            }
            return map;
        }
    }
}
