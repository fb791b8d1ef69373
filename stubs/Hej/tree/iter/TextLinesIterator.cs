// Plain stand-in for the core engine's TextLinesIterator: only the members that src/ calls or overrides.
using System;
using System.IO;
using Saxon.Hej.om;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Hej.tree.iter
{
    /// <summary>
    /// Delivers the lines of a text resource as strings. Each line is checked against the
    /// character test, if there is one; read errors are reported through handleIOError.
    /// </summary>
    public abstract class TextLinesIterator : SequenceIterator
    {
        protected LineNumberReader reader;
        protected IntPredicateProxy checker;
        protected Uri uri;
        private int position = 0;

        protected TextLinesIterator() { }

        public virtual Item next()
        {
            if (position < 0)
            {
                return null;
            }
            string s;
            try
            {
                s = reader.readLine();
            }
            catch (IOException err)
            {
                throw handleIOError(uri, err);
            }
            if (s == null)
            {
                reader.close();
                position = -1;
                return null;
            }
            if (position == 0 && s.StartsWith('\uFEFF'))
            {
                s = s.Substring(1);
            }
            int bad = checker == null ? -1 : UTF16CharacterSet.firstInvalidChar(StringTool.codePoints(s), checker);
            if (bad >= 0)
            {
                throw new XPathException("The text file contains a character that is illegal in XML (line "
                                         + (position + 1) + ", code point " + bad + ")", "FOUT1190");
            }
            position++;
            return new StringValue(s);
        }

        public virtual void close() { reader.close(); }

        /// <summary>Makes the error to throw when reading fails.</summary>
        protected internal abstract XPathException handleIOError(Uri uri, IOException err);
    }
}
