// Plain stand-in for the core engine's base of the unparsed-text functions: only the members that src/ uses.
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
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string text = reader.ReadToEnd();
            for (int i = 0; i < text.Length; i++)
            {
                int c = text[i];
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    c = char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                }
                if (!checker.test(c))
                {
                    throw new XPathException("The text file contains a character that is illegal in XML (x" + c.ToString("x") + ")", "FOUT1190");
                }
            }
            sb.Append(text);
            return sb;
        }
    }
}
