// Plain stand-in for the core engine's Tokenizer class: only the members that src/ uses.
using System;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the XPath tokenizer. It keeps the current-token fields that parsers read;
    /// splitting XPath text into tokens is left to the full engine.</summary>
    public class Tokenizer
    {
        public const int DEFAULT_STATE = 0;

        public int currentToken = Token.EOF;
        public string currentTokenValue;
        public int currentTokenStartOffset;
        public int languageLevel;
        private int state = DEFAULT_STATE;

        public void setState(int state)
        {
            this.state = state;
        }

        public void tokenize(string input, int start, int end)
        {
            throw new NotSupportedException("Tokenizer.tokenize (XPath lexing): needs the full engine, which this stand-in does not contain");
        }

        public void next()
        {
            throw new NotSupportedException("Tokenizer.next (XPath lexing): needs the full engine, which this stand-in does not contain");
        }

        public void lookAhead()
        {
            throw new NotSupportedException("Tokenizer.lookAhead (XPath lexing): needs the full engine, which this stand-in does not contain");
        }
    }
}
