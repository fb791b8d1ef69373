// Plain stand-in for the core engine's QueryReader: only the members that src/ uses.
using System.IO;
using System.Text;
using Saxon.Hej.trans;
using Saxon.Hej.z;

namespace Saxon.Hej.query
{
    /// <summary>Reads the text of a query from a stream.</summary>
    public static class QueryReader
    {
        /// <summary>Read a query from a stream in the given encoding (UTF-8 when null), checking its characters.</summary>
        public static string readInputStream(Stream stream, string encoding, IntPredicateProxy nameChecker)
        {
            Encoding enc = encoding == null ? new UTF8Encoding(false) : Encoding.GetEncoding(encoding);
            string text;
            using (StreamReader reader = new StreamReader(stream, enc, encoding == null))
            {
                text = reader.ReadToEnd();
            }
            for (int i = 0; i < text.Length; i++)
            {
                int c = text[i];
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    c = char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                }
                if (!nameChecker.test(c))
                {
                    throw new XPathException("Invalid XML character (x" + c.ToString("x") + ") in query text", "XPST0003");
                }
            }
            return text;
        }
    }
}
