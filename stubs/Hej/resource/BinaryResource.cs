// Plain stand-in for the core engine's BinaryResource: only the members that src/ calls.
using System;
using System.Text;
using Saxon.Hej.trans;

namespace Saxon.Hej.resource
{
    /// <summary>A resource read as bytes, with helpers to turn bytes into text and back in a named encoding.</summary>
    public class BinaryResource
    {
        /// <summary>Decodes length bytes starting at offset, in the named encoding.</summary>
        public static string decode(byte[] bytes, int offset, int length, string encoding)
        {
            return getEncoding(encoding).GetString(bytes, offset, length);
        }

        /// <summary>Encodes a string in the named encoding.</summary>
        public static byte[] encode(string value, string encoding)
        {
            return getEncoding(encoding).GetBytes(value);
        }

        private static Encoding getEncoding(string name)
        {
            try
            {
                return Encoding.GetEncoding(name, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
            }
            catch (ArgumentException)
            {
                throw new XPathException("Unknown encoding " + name);
            }
        }
    }
}
