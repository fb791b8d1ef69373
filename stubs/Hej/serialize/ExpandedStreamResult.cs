// Plain stand-in for the core engine's ExpandedStreamResult: only the members that src/ calls.
using System;
using System.IO;
using System.Text;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.str;
using Saxon.Hej.trans;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// A stream result worked out into a character writer: the writer given, or one encoding to the
    /// byte stream given, or one writing to the file named by the system id.
    /// </summary>
    public class ExpandedStreamResult
    {
        private readonly Configuration config;
        private readonly StreamResult result;
        private readonly Properties outputProperties;
        private bool mustClose = false;
        private UnicodeWriter writer;

        public ExpandedStreamResult(Configuration config, StreamResult result, Properties outputProperties)
        {
            this.config = config;
            this.result = result;
            this.outputProperties = outputProperties;
        }

        /// <summary>True if the writer was opened here, so the serializer must close it.</summary>
        public bool isMustCloseAfterUse() { return mustClose; }

        public UnicodeWriter obtainUnicodeWriter()
        {
            if (writer != null)
            {
                return writer;
            }
            Encoding encoding = getEncoding();
            TextWriter tw;
            if (result.getWriter() != null)
            {
                tw = result.getWriter();
            }
            else if (result.getOutputStream() != null)
            {
                tw = new StreamWriter(result.getOutputStream(), encoding);
            }
            else if (result.getSystemId() != null)
            {
                string path = result.getSystemId();
                if (path.StartsWith("file:"))
                {
                    path = new Uri(path).LocalPath;
                }
                tw = new StreamWriter(new FileStream(path, FileMode.Create), encoding);
                mustClose = true;
            }
            else
            {
                throw new XPathException("Result has no system ID, writer, or output stream defined", "SXRD0004");
            }
            writer = new TextWriterUnicodeWriter(tw, mustClose);
            return writer;
        }

        private Encoding getEncoding()
        {
            string name = outputProperties == null ? null : outputProperties.getProperty("encoding");
            if (name == null || name.Trim().Equals("UTF-8", StringComparison.OrdinalIgnoreCase))
            {
                // The byte-order-mark output property is never read, so UTF-8 output here never
                // starts with a BOM. Saxon writes one when byte-order-mark is yes.
                return new UTF8Encoding(false);
            }
            try
            {
                return Encoding.GetEncoding(name.Trim());
            }
            catch (ArgumentException)
            {
                throw new XPathException("Unknown encoding requested: " + name, "SESU0007");
            }
        }

        /// <summary>Writes characters to a .NET text writer.</summary>
        private sealed class TextWriterUnicodeWriter : UnicodeWriter
        {
            private readonly TextWriter tw;
            private readonly bool closeAtEnd;

            public TextWriterUnicodeWriter(TextWriter tw, bool closeAtEnd)
            {
                this.tw = tw;
                this.closeAtEnd = closeAtEnd;
            }

            public void write(UnicodeString chars) { tw.Write(chars.ToString()); }
            public void write(string chars) { tw.Write(chars); }
            public void flush() { tw.Flush(); }

            public void close()
            {
                tw.Flush();
                if (closeAtEnd)
                {
                    tw.Dispose();
                }
            }
        }
    }
}
