using System;

namespace Saxon.Impl.Helpers {

    /// <summary>
    /// This class fills various gaps in the {@link Uri} class.
    /// </summary>

    public class UriUtils {
        /// <summary>
        /// Opaque here means an absolute URI whose path starts with neither a slash nor a
        /// backslash, excluding file and UNC URIs.
        /// </summary>
        public static bool IsOpaque(Uri uri) {
            return uri.IsAbsoluteUri && !uri.LocalPath.StartsWith("/") && !uri.LocalPath.StartsWith("\\") &&
                   !uri.IsFile &&
                   !uri.IsUnc;
        }

        public static Uri Normalize(Uri uri) {
            return uri;
        }

        /// <summary>
        /// The leading '?' is removed. An empty query gives null, and anything else is returned
        /// percent-decoded.
        /// </summary>
        public static string? GetQuery(Uri uri) {
            var query = uri.Query;
            if (query.StartsWith("?")) {
                query = query[1..];
            }

            return query == "" ? null : Uri.UnescapeDataString(query);
        }

        /// <summary>
        /// The leading '#' is removed. An empty fragment gives null, and anything else is returned
        /// percent-decoded.
        /// </summary>
        public static string? GetFragment(Uri uri) {
            var fragment = uri.Fragment;
            if (fragment.StartsWith("#")) {
                fragment = fragment[1..];
            }

            return fragment == "" ? null : Uri.UnescapeDataString(fragment);
        }

        public static Uri Build(
            string scheme,
            string? userInfo,
            string? host,
            int port,
            string path,
            string? query,
            string? fragment) {
            // userInfo is passed as the user name. A null query or fragment is passed to
            // UriBuilder as given.
            return new UriBuilder(scheme, host, port, path) { UserName = userInfo, Query = query, Fragment = fragment }.Uri;
        }

        private static readonly System.Text.RegularExpressions.Regex twoHexDigits = new("[0-9a-fA-F][0-9a-fA-F]");

        // The methods below are all extensions used within Saxon

        /// <summary>
        /// Convert an Uri to a URL
        /// </summary>
        public static Saxon.Ejava.net.URL ToURL(Uri uri) {
            throw new Exception(uri.ToString());
        }

        /// <summary>
        /// Preliminary screening to ensure a string contains no character that we know
        /// is unacceptable.
        /// </summary>
        public static bool passesAdditionalChecks(Uri uri) {
            // An original string that is already well-formed passes with no further checks.
            if (uri.IsWellFormedOriginalString()) {
                return true;
            }

            var s = uri.OriginalString;

            // Special check for URIs containing % not followed by two hex digits
            var index = 0;
            while (index >= 0) {
                index = s.IndexOf('%', index);
                if (index < 0) {
                    break;
                }

                // Each '%' must be followed by two hex digits. For example, "a%2Fb" passes, while
                // "a%2" and "a%zz" fail.
                if (index + 3 > s.Length || !twoHexDigits.Match(s.Substring(index + 1, 2)).Success) {
                    return false;
                }

                // The scan skips the whole escape so that its digits are not looked at again.
                index += 3;
            }

            // The remaining characters are escaped before the well-formedness test, so characters
            // that only need escaping do not fail it.
            var escaped = Uri.EscapeUriString(s);

            if (uri.IsAbsoluteUri) {
                if (new Uri(escaped).IsWellFormedOriginalString()) {
                    return true;
                }

                return false;
            } else {
// relative URI reference
                var slash = s.IndexOf('/');
                // With no slash, a colon anywhere in the string counts as being before the first
                // slash.
                if (slash < 0) {
                    slash = s.Length;
                }

                var colonpos = s.IndexOf(':');
                // In a relative reference, a colon in the first segment would be read as a scheme
                // separator.
                if (colonpos >= 0 && colonpos < slash) {
//colon before first slash
                    return false;
                }

                // The reference is resolved against a fixed absolute base only so that its
                // well-formedness can be tested.
                if (new Uri(new Uri("http://www.w3.org/"), escaped).IsWellFormedOriginalString()) {
                    return true;
                }

                return false;
            }
        }
    }
}
