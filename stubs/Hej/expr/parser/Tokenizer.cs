// Plain stand-in for the core engine's Tokenizer class: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the XPath tokenizer. It keeps the current-token fields that parsers read
    /// and splits the path language of identity-constraint selectors and fields into tokens: names,
    /// "*" and "prefix:*", "@", ".", "/", "//", "|" and "union", axis names with "::", and the
    /// brackets and integers of a numeric predicate. Lexing anything else (such as "*" after an
    /// operand, a multiplication) is left to the full engine.</summary>
    public class Tokenizer
    {
        public const int DEFAULT_STATE = 0;

        public int currentToken = Token.EOF;
        public string currentTokenValue;
        public int currentTokenStartOffset;
        public int languageLevel;
        private int state = DEFAULT_STATE;
        private string input;
        private int inputOffset;
        private int inputLength;

        public void setState(int state)
        {
            this.state = state;
        }

        public void tokenize(string input, int start, int end)
        {
            this.input = input;
            inputOffset = start;
            inputLength = end < 0 ? input.Length : end;
            currentToken = Token.EOF;
            next();
        }

        /// <summary>Reads the next token. A name after an operand is an operator; "union" is the
        /// only one read.</summary>
        public void next()
        {
            int preceding = currentToken;
            bool afterOperand = preceding == Token.NAME || preceding == Token.STAR || preceding == Token.PREFIXED_STAR
                || preceding == Token.DOT || preceding == Token.NUMBER || preceding == Token.RSQB;
            skipWhitespace();
            currentTokenStartOffset = inputOffset;
            if (inputOffset >= inputLength)
            {
                setToken(Token.EOF, null);
                return;
            }
            char c = input[inputOffset++];
            switch (c)
            {
                case '/':
                    if (inputOffset < inputLength && input[inputOffset] == '/')
                    {
                        inputOffset++;
                        setToken(Token.DSLASH, "//");
                    }
                    else
                    {
                        setToken(Token.SLASH, "/");
                    }
                    return;
                case '|':
                    setToken(Token.UNION, "|");
                    return;
                case '@':
                    setToken(Token.AT, "@");
                    return;
                case '[':
                    setToken(Token.LSQB, "[");
                    return;
                case ']':
                    setToken(Token.RSQB, "]");
                    return;
                case '.':
                    // Saxon lexes '..' as DOTDOT and '.5' as a number; here both fall through to
                    // the final exception.
                    if (inputOffset < inputLength && (input[inputOffset] == '.' || char.IsAsciiDigit(input[inputOffset])))
                    {
                        break;
                    }
                    setToken(Token.DOT, ".");
                    return;
                case '*':
                    // After an operand Saxon reads '*' as multiplication, and '*:' starts a
                    // wildcard; here both fall through to the exception.
                    if (afterOperand || (inputOffset < inputLength && input[inputOffset] == ':'))
                    {
                        break;
                    }
                    setToken(Token.STAR, "*");
                    return;
            }
            if (char.IsAsciiDigit(c))
            {
                int digits = currentTokenStartOffset;
                while (inputOffset < inputLength && char.IsAsciiDigit(input[inputOffset]))
                {
                    inputOffset++;
                }
                if (inputOffset >= inputLength || (input[inputOffset] != '.' && !NameChecker.isNCNameChar(input[inputOffset])))
                {
                    setToken(Token.NUMBER, input.Substring(digits, inputOffset - digits));
                    return;
                }
            }
            else if (NameChecker.isNCNameStartChar(c))
            {
                string name = readNCName(currentTokenStartOffset);
                if (peek(":*"))
                {
                    inputOffset += 2;
                    setToken(Token.PREFIXED_STAR, name + ":*");
                    return;
                }
                if (peek(":") && !peek("::") && inputOffset + 1 < inputLength && NameChecker.isNCNameStartChar(input[inputOffset + 1]))
                {
                    name += ":" + readNCName(inputOffset + 1);
                }
                int afterName = inputOffset;
                skipWhitespace();
                if (peek("::") && name.IndexOf(':') < 0)
                {
                    // The last axis name is not XPath syntax (an axis used internally).
                    int axis = Array.IndexOf(AxisInfo.axisName, name);
                    if (axis < 0 || axis == AxisInfo.axisName.Length - 1)
                    {
                        throw new XPathException("Unknown axis name: " + name, "XPST0003");
                    }
                    inputOffset += 2;
                    setToken(Token.AXIS, name);
                    return;
                }
                if (!peek("("))
                {
                    inputOffset = afterName;
                    if (!afterOperand)
                    {
                        setToken(Token.NAME, name);
                        return;
                    }
                    // Of the operator names that Saxon reads after an operand ('and', 'or', 'div'
                    // ...), only 'union' is lexed here.
                    if (name == "union")
                    {
                        setToken(Token.UNION, name);
                        return;
                    }
                }
            }
            throw new NotSupportedException("Tokenizer.next (XPath lexing at \"" + input.Substring(currentTokenStartOffset, inputLength - currentTokenStartOffset) +
                "\"): needs the full engine, which this stand-in does not contain");
        }

        public void lookAhead()
        {
            throw new NotSupportedException("Tokenizer.lookAhead (XPath lexing): needs the full engine, which this stand-in does not contain");
        }

        private void setToken(int token, string value)
        {
            currentToken = token;
            currentTokenValue = value;
        }

        private void skipWhitespace()
        {
            // Unlike Saxon, this does not skip an XPath comment '(: ... :)': its '(' reaches the
            // exception.
            while (inputOffset < inputLength && " \t\r\n".IndexOf(input[inputOffset]) >= 0)
            {
                inputOffset++;
            }
        }

        private bool peek(string s)
        {
            return inputOffset + s.Length <= inputLength && string.CompareOrdinal(input, inputOffset, s, 0, s.Length) == 0;
        }

        /// <summary>Reads the NCName that starts at start (a name start character).</summary>
        private string readNCName(int start)
        {
            inputOffset = start + 1;
            while (inputOffset < inputLength && NameChecker.isNCNameChar(input[inputOffset]))
            {
                inputOffset++;
            }
            return input.Substring(start, inputOffset - start);
        }
    }
}
