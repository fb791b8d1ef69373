using System.Text;
using System.Text.RegularExpressions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Splits a URI into the fields of the record that VendorFunctionSetPE declares for
    /// saxon:analyze-uri. Every field is present; a component the URI lacks is an empty sequence.
    /// The raw fields hold the text as written, the others with %HH escapes decoded (UTF-8). A URI
    /// with a scheme whose scheme-specific part does not start with "/" is opaque: it has no
    /// authority, path or query. An authority that is not user@host:port is kept whole, without
    /// host, userInfo or port. A URI that is not valid has only isValid, isAbsolute and isOpaque
    /// (all false) and the error.
    /// </summary>
    public static class Parts
    {
        // RFC 3986, appendix B
        private static readonly Regex uriPattern =
            new Regex(@"^(?:([^:/?#]+):)?(?://([^/?#]*))?([^?#]*)(?:\?([^#]*))?(?:#(.*))?$", RegexOptions.Singleline);

        private static readonly Regex schemePattern = new Regex(@"^[A-Za-z][A-Za-z0-9+.-]*");

        private static readonly Regex serverPattern = new Regex(
            @"^(?:([^@]*)@)?((?:[A-Za-z0-9](?:[A-Za-z0-9-]*[A-Za-z0-9])?\.)*[A-Za-z](?:[A-Za-z0-9-]*[A-Za-z0-9])?\.?|[0-9]{1,3}(?:\.[0-9]{1,3}){3}|\[[0-9A-Fa-f:.]+\])(?::([0-9]*))?$");

        // Punctuation allowed, besides letters, digits, -_.!~*'() and escapes, in each part.
        private const string PathMarks = ";/:@&=+$,";
        private const string UricMarks = ";/?:@&=+$,[]";
        private const string UserInfoMarks = ";:&=+$,";
        private const string AuthorityMarks = ";:@&=+$,";

        public static MapItem uriComponents(string uri)
        {
            Match m = uriPattern.Match(uri);
            string scheme = part(m, 1), authority = part(m, 2), path = m.Groups[3].Value, query = part(m, 4), fragment = part(m, 5);
            int sspStart = scheme == null ? 0 : scheme.Length + 1;
            string ssp = uri.Substring(sspStart, (fragment == null ? uri.Length : m.Groups[5].Index - 1) - sspStart);
            bool opaque = scheme != null && !ssp.StartsWith('/');
            string error = null, userInfo = null, host = null, port = null;
            if (uri.StartsWith(':'))
            {
                error = "Expected scheme name at index 0";
            }
            else if (scheme != null && schemePattern.Match(scheme).Length < scheme.Length)
            {
                error = "Illegal character in scheme name at index " + schemePattern.Match(scheme).Length;
            }
            else if (scheme != null && ssp.Length == 0)
            {
                error = "Expected scheme-specific part at index " + sspStart;
            }
            else if (opaque)
            {
                error = illegal(uri, "opaque part", sspStart, ssp.Length, UricMarks);
                authority = path = query = null;
            }
            else
            {
                if (authority == "" && path == "" && query == null && fragment == null)
                {
                    error = "Expected authority at index " + m.Groups[2].Index;
                }
                else if (authority == "")
                {
                    authority = null;
                }
                else if (authority != null)
                {
                    Match a = serverPattern.Match(authority);
                    if (a.Success && illegal(authority, "", 0, a.Groups[1].Length, UserInfoMarks) == null
                        && (a.Groups[3].Length == 0 || int.TryParse(a.Groups[3].Value, out _)))
                    {
                        userInfo = part(a, 1);
                        host = a.Groups[2].Value;
                        port = a.Groups[3].Length == 0 ? null : a.Groups[3].Value;
                    }
                    else
                    {
                        error = illegal(uri, "authority", m.Groups[2].Index, authority.Length, AuthorityMarks);
                    }
                }
                error ??= illegal(uri, "path", m.Groups[3].Index, path.Length, PathMarks);
                error ??= query == null ? null : illegal(uri, "query", m.Groups[4].Index, query.Length, UricMarks);
            }
            error ??= fragment == null ? null : illegal(uri, "fragment", m.Groups[5].Index, fragment.Length, UricMarks);

            DictionaryMap map = new DictionaryMap();
            bool valid = error == null;
            map.initialPut("isValid", BooleanValue.get(valid));
            map.initialPut("isAbsolute", BooleanValue.get(valid && scheme != null));
            map.initialPut("isOpaque", BooleanValue.get(valid && opaque));
            map.initialPut("port", valid && port != null ? new Int64Value(int.Parse(port)) : EmptySequence.getInstance());
            map.initialPut("queryParams", valid && query != null ? queryParams(query) : EmptySequence.getInstance());
            if (!valid)
            {
                scheme = authority = userInfo = host = ssp = path = query = fragment = null;
            }
            putRawAndDecoded(map, "authority", "rawAuthority", authority);
            putRawAndDecoded(map, "userInfo", "rawUserInfo", userInfo);
            map.initialPut("scheme", optional(scheme));
            map.initialPut("host", optional(host));
            putRawAndDecoded(map, "schemeSpecificPart", "rawSchemeSpecificPart", ssp);
            putRawAndDecoded(map, "path", "rawPath", path);
            putRawAndDecoded(map, "query", "rawQuery", query);
            putRawAndDecoded(map, "fragment", "rawFragment", fragment);
            map.initialPut("asciiString", optional(valid ? toAscii(uri) : null));
            map.initialPut("error", optional(valid ? null : error + ": " + uri));
            return map;
        }

        private static string part(Match m, int group)
        {
            return m.Groups[group].Success ? m.Groups[group].Value : null;
        }

        private static GroundedValue optional(string s)
        {
            return s == null ? EmptySequence.getInstance() : new StringValue(s);
        }

        private static void putRawAndDecoded(DictionaryMap map, string name, string rawName, string raw)
        {
            map.initialPut(name, optional(raw == null ? null : System.Uri.UnescapeDataString(raw)));
            map.initialPut(rawName, optional(raw));
        }

        /// <summary>The name=value pairs of the query, decoded; a name given twice keeps its last value.</summary>
        private static MapItem queryParams(string query)
        {
            DictionaryMap map = new DictionaryMap();
            foreach (string param in query.Split('&', System.StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = param.IndexOf('=');
                map.initialPut(System.Uri.UnescapeDataString(eq < 0 ? param : param.Substring(0, eq)),
                    new StringValue(eq < 0 ? "" : System.Uri.UnescapeDataString(param.Substring(eq + 1))));
            }
            return map;
        }

        /// <summary>
        /// The message for the first character of s[start, start+length) that the part does not
        /// allow, or null if there is none. Letters, digits, -_.!~*'(), %HH escapes and non-ASCII
        /// characters other than controls and spaces are allowed in every part.
        /// </summary>
        private static string illegal(string s, string partName, int start, int length, string marks)
        {
            for (int i = start; i < start + length; i++)
            {
                char c = s[i];
                if (c == '%')
                {
                    if (i + 2 >= start + length || !char.IsAsciiHexDigit(s[i + 1]) || !char.IsAsciiHexDigit(s[i + 2]))
                    {
                        return "Malformed escape pair at index " + i;
                    }
                    i += 2;
                }
                else if (!char.IsAsciiLetterOrDigit(c) && ("-_.!~*'()" + marks).IndexOf(c) < 0
                         && (c < 0x80 || char.IsControl(c) || char.IsWhiteSpace(c)))
                {
                    return "Illegal character in " + partName + " at index " + i;
                }
            }
            return null;
        }

        /// <summary>The URI with each non-ASCII character written as %HH escapes of its UTF-8 octets.</summary>
        private static string toAscii(string uri)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < uri.Length; i++)
            {
                if (uri[i] < 0x80)
                {
                    sb.Append(uri[i]);
                }
                else
                {
                    int n = char.IsSurrogatePair(uri, i) ? 2 : 1;
                    foreach (byte b in Encoding.UTF8.GetBytes(uri.Substring(i, n)))
                    {
                        sb.Append('%').Append(b.ToString("X2"));
                    }
                    i += n - 1;
                }
            }
            return sb.ToString();
        }
    }
}
