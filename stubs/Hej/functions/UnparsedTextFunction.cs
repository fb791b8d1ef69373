// Plain stand-in for the core engine's base of the unparsed-text functions: only the members that src/ uses.
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.z;

namespace Saxon.Hej.functions
{
    /// <summary>Base of unparsed-text(), unparsed-text-lines() and unparsed-text-available().</summary>
    public abstract class UnparsedTextFunction : SystemFunction
    {
        /// <summary>Read all text from the reader, checking that every character is allowed by the checker.</summary>
        public static System.Text.StringBuilder readFile(IntPredicateProxy checker, System.IO.TextReader reader)
        {
            string text = reader.ReadToEnd();
            int bad = UTF16CharacterSet.firstInvalidChar(StringTool.codePoints(text), checker);
            if (bad >= 0)
            {
                throw new XPathException("The text file contains a character that is illegal in XML (x" + bad.ToString("x") + ")", "FOUT1190");
            }
            return new System.Text.StringBuilder(text);
        }
    }
}
