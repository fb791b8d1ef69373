using System;
using System.IO;
using System.Text;
using UnsupportedEncodingException = Saxon.Ejava.io.UnsupportedEncodingException;

namespace Saxon.Impl.Helpers {

    /// <summary>
    /// Stream helpers that the .NET classes do not offer in the form the callers need.
    /// </summary>
    public class IOUtils {
        /// <summary>
        /// A writer on the stream in the named encoding; an encoding that .NET does not know raises
        /// UnsupportedEncodingException.
        /// </summary>
        public static TextWriter newOutputStreamWriter(Stream stream, string encoding) {
            Encoding enc;
            try {
                enc = StringUtils.EncodingForName(encoding);
            } catch (ArgumentException) {
                throw new UnsupportedEncodingException(encoding);
            }
            return new StreamWriter(stream, enc);
        }
    }
}
