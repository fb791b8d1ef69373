// Plain stand-in for the core engine's BinaryResource: only the members that src/ calls.
using Saxon.Impl.Helpers;

namespace Saxon.Hej.resource
{
    /// <summary>A resource read as bytes, with helpers to turn bytes into text and back in a named encoding.</summary>
    public class BinaryResource
    {
        /// <summary>Decodes length bytes starting at offset, in the named encoding.</summary>
        public static string decode(byte[] bytes, int offset, int length, string encoding)
        {
            return StringUtils.decode(bytes, offset, length, encoding);
        }

        /// <summary>Encodes a string in the named encoding.</summary>
        public static byte[] encode(string value, string encoding)
        {
            return StringUtils.encode(value, encoding);
        }
    }
}
