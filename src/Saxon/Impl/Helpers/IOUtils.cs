using System.IO;
using System.Text;

namespace Saxon.Impl.Helpers {

    /// <summary>
    /// Stream helpers that the .NET classes do not offer in the form the callers need.
    /// </summary>
    public class IOUtils {
        /// <summary>
        /// A writer on the stream in the named encoding, writing no byte-order mark in UTF-8; an
        /// encoding that .NET does not know raises UnsupportedEncodingException.
        /// </summary>
        public static TextWriter newOutputStreamWriter(Stream stream, string encoding) {
            Encoding enc = StringUtils.EncodingForName(encoding);
            return new StreamWriter(stream, enc is UTF8Encoding ? new UTF8Encoding(false) : enc);
        }
    }
}
