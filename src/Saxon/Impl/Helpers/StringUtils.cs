/*
 * Converts between strings and bytes by encoding name, throwing XPathException for unknown names
 * or unmappable data, and gives small string helpers. UTF-16 is handled specially: encoding writes
 * a big-endian byte order mark, and decoding reads one to choose the byte order.
 */
using System;
using System.Text;
using Saxon.Hej.trans;

namespace Saxon.Impl.Helpers {
    /// <summary>
    /// Some helper methods for working with Strings
    /// </summary>

    public class StringUtils {
        /// <summary>
        /// Shared Latin-1 encoding, looked up once.
        /// </summary>
        public static readonly Encoding LATIN_1 = Encoding.GetEncoding("iso-8859-1");
        public const char BOM = '\uFEFF';

        public static void stringToCharArray(string str, int begin, int end, char[] buff, int dest) {
            // end is exclusive: begin 2, end 5 copies three chars into buff from index dest.
            str.CopyTo(begin, buff, dest, end - begin);
        }
        public static bool stringEqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static string? nullIfEmpty(string? a) {
            return string.IsNullOrEmpty(a) ? null : a;
        }

        public static byte[] encode(string s, string encodingName) {
            Encoding cs;
            try {
                if (stringEqualsIgnoreCase(encodingName, "utf-16")) {
                    // A BOM is put in front and big-endian is used, so "A" encodes as FE FF 00 41.
                    s = BOM + s;
                    cs = Encoding.GetEncoding("UTF-16BE", EncoderFallback.ExceptionFallback,
                        DecoderFallback.ExceptionFallback);
                } else {
                    // Exception fallbacks make unmappable characters or bytes throw instead of
                    // being replaced with a substitute.
                    cs = Encoding.GetEncoding(encodingName, EncoderFallback.ExceptionFallback,
                        DecoderFallback.ExceptionFallback);
                }
            } catch (ArgumentException err) {
                throw new XPathException("Unsupported encoding " + encodingName, err);
            }

            try {
                return cs.GetBytes(s);
            } catch (EncoderFallbackException err) {
                throw new XPathException("Invalid characters for encoding " + encodingName, err);
            }
        }

        public static string decode(byte[] value, int offset, int len, string encodingName) {
            // For "utf-16", a BOM in the first two bytes of the slice picks the byte order.
            // Otherwise the name is passed on as given.
            if (stringEqualsIgnoreCase(encodingName, "utf-16") && len >= 2) {
                if (value[offset] == (byte) 0xFE && value[offset + 1] == (byte) 0xFF) {
                    encodingName = "UTF-16BE";
                } else if (value[offset] == (byte) 0xFF && value[offset + 1] == (byte) 0xFE) {
                    encodingName = "UTF-16LE";
                }
            }

            Encoding cs;
            try {
                cs = Encoding.GetEncoding(
                    encodingName, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
            } catch (ArgumentException err) {
                throw new XPathException("Unsupported encoding " + encodingName, err);
            }

            try {
                var s = new string(cs.GetChars(value, offset, len));
                // Decoding keeps a BOM as U+FEFF, so one leading BOM char is dropped here,
                // whichever encoding was used.
                if (s.StartsWith(BOM)) {
                    s = s.Substring(1, s.Length - 1);
                }

                return s;
            } catch (DecoderFallbackException err) {
                throw new XPathException("Invalid bytes for decoding " + encodingName, err);
            }
        }
        
        public static Encoding EncodingForName(string enc) {
            // Only the exact spelling "UTF8" is remapped; any other unknown name ends in
            // UnsupportedEncodingException.
            if (enc == "UTF8") {
                enc = "utf-8";
            }

            try {
                return Encoding.GetEncoding(enc);
            } catch (ArgumentException) {
                throw new Saxon.Ejava.io.UnsupportedEncodingException(enc);
            }
        }
    }
}
