// Plain stand-in for the core engine's QueryReader: only the members that src/ uses.
using System.IO;
using System.Text;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Hej.query
{
    /// <summary>Reads the text of a query from a stream.</summary>
    public static class QueryReader
    {
        /// <summary>Read a query from a stream in the given encoding (UTF-8 when null), checking its characters.</summary>
        public static string readInputStream(Stream stream, string encoding, IntPredicateProxy nameChecker)
        {
            Encoding enc = encoding == null ? new UTF8Encoding(false) : StringUtils.EncodingForName(encoding);
            string text;
            using (StreamReader reader = new StreamReader(stream, enc, encoding == null))
            {
                text = reader.ReadToEnd();
            }
            int bad = UTF16CharacterSet.firstInvalidChar(StringTool.codePoints(text), nameChecker);
            if (bad >= 0)
            {
                throw new XPathException("Invalid XML character (x" + bad.ToString("x") + ") in query text", "XPST0003");
            }
            return text;
        }
    }
}
