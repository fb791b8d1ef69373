// Plain stand-in for the core engine's XPathParser class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using System.Numerics;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.query;
using Saxon.Hej.tree.util;
using Saxon.Hej.value;
using Saxon.Hej.z;
using SequenceType = Saxon.Hej.value.SequenceType;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the XPath parser. It keeps the parser's settings and the state that
    /// extensions share (range variables, inline function stack) and reports syntax errors; it
    /// parses the paths of identity-constraint selectors and fields (see parse), and leaves
    /// parsing other XPath text to the full engine.</summary>
    public class XPathParser
    {
        /// <summary>The language being parsed.</summary>
        public enum ParsedLanguage
        {
            XPATH,
            XSLT_PATTERN,
            SEQUENCE_TYPE,
            XQUERY,
            EXTENDED_ITEM_TYPE
        }

        /// <summary>A fast parser for common simple expressions, tried before the full parser.</summary>
        public interface Accelerator
        {
        }

        /// <summary>What the parser keeps about an inline function while parsing its body.</summary>
        public class InlineFunctionDetails
        {
            public IndexedStack<LocalBinding> outerVariables;
            public IList<LocalBinding> outerVariablesUsed;
            public IList<UserFunctionParameter> implicitParams;
        }

        protected Tokenizer t;
        protected IntPredicateProxy charChecker;
        protected StaticContext env;
        public IndexedStack<InlineFunctionDetails> inlineFunctionStack = new IndexedStack<InlineFunctionDetails>();
        private IndexedStack<LocalBinding> rangeVariables = new IndexedStack<LocalBinding>();
        private ParsedLanguage language = ParsedLanguage.XPATH;
        private int languageVersion = 20;
        private QNameParser qNameParser;
        private Accelerator accelerator;
        private ParserExtension parserExtension;
        private CodeInjector codeInjector;
        private int catchDepth;

        protected static NotSupportedException needsEngine(string what)
        {
            return new NotSupportedException(what + ": needs the full engine, which this stand-in does not contain");
        }

        public void setLanguage(ParsedLanguage language, int version)
        {
            this.language = language;
            languageVersion = version;
        }

        public void setQNameParser(QNameParser qp)
        {
            qNameParser = qp;
        }

        public Tokenizer getTokenizer()
        {
            return t;
        }

        public StaticContext getStaticContext()
        {
            return env;
        }

        public void setAccelerator(Accelerator accelerator)
        {
            this.accelerator = accelerator;
        }

        public void setParserExtension(ParserExtension extension)
        {
            parserExtension = extension;
        }

        public void setCodeInjector(CodeInjector injector)
        {
            codeInjector = injector;
        }

        public void setCatchDepth(int depth)
        {
            catchDepth = depth;
        }

        public IndexedStack<LocalBinding> getRangeVariables()
        {
            return rangeVariables;
        }

        public void setRangeVariables(IndexedStack<LocalBinding> variables)
        {
            rangeVariables = variables;
        }

        public void declareRangeVariable(LocalBinding declaration)
        {
            rangeVariables.push(declaration);
        }

        public void undeclareRangeVariable()
        {
            rangeVariables.pop();
        }

        /// <summary>Reports a static (syntax) error.</summary>
        public void grumble(string message)
        {
            grumble(message, "XPST0003");
        }

        public void grumble(string message, string errorCode)
        {
            throw new XPathException(message, errorCode);
        }

        public void expect(int token)
        {
            if (t.currentToken != token)
            {
                grumble("expected \"" + Token.tokens[token] + "\", found " + currentTokenDisplay());
            }
        }

        protected string currentTokenDisplay()
        {
            if (t.currentToken == Token.NAME || t.currentToken == Token.STRING_LITERAL || t.currentToken == Token.NUMBER)
            {
                return "\"" + t.currentTokenValue + "\"";
            }
            return "\"" + Token.tokens[t.currentToken] + "\"";
        }

        /// <summary>Fails with a static error unless a parser extension (the syntax extensions) is set.</summary>
        public void checkSyntaxExtensions(string construct)
        {
            if (parserExtension == null)
            {
                grumble("Use of " + construct + " requires syntax extensions to be enabled");
            }
        }

        public StructuredQName makeStructuredQName(string lexicalName, string defaultUri)
        {
            if (qNameParser == null)
            {
                throw needsEngine("XPathParser.makeStructuredQName without a QName parser");
            }
            return qNameParser.parse(lexicalName, defaultUri);
        }

        /// <summary>Wraps the expression for tracing when a code injector is set; otherwise returns it unchanged.</summary>
        public Expression makeTracer(Expression exp, StructuredQName qName)
        {
            if (codeInjector == null)
            {
                return exp;
            }
            throw needsEngine("XPathParser.makeTracer with a code injector");
        }

        public void nextToken()
        {
            t.next();
        }

        /// <summary>Sets the location of the expression to that of the current token.</summary>
        public void setLocation(Expression exp)
        {
            setLocation(exp, t.currentTokenStartOffset);
        }

        /// <summary>Sets the location of the expression: that of the construct holding the XPath text.</summary>
        public void setLocation(Expression exp, int offset)
        {
            exp.setLocation(makeLocation());
        }

        /// <summary>The location of the construct holding the XPath text (offsets within the text are not kept).</summary>
        protected Location makeLocation()
        {
            return env.getContainingLocation();
        }

        /// <summary>Parses the paths that the tokenizer reads (see Tokenizer): a union of paths of
        /// steps, each a "." or a node test on an axis, with integer predicates. Parsing anything
        /// else is left to the full engine.</summary>
        public Expression parse(string expression, int start, int terminator, StaticContext env)
        {
            this.env = env;
            if (qNameParser == null)
            {
                setQNameParser(new QNameParser(env.getNamespaceResolver()));
            }
            t = new Tokenizer();
            t.tokenize(expression, start, -1);
            Expression exp = parseRelativePath();
            while (t.currentToken == Token.UNION)
            {
                nextToken();
                exp = new VennExpression(exp, Token.UNION, parseRelativePath());
                setLocation(exp);
            }
            if (t.currentToken != terminator)
            {
                grumble("Unexpected token " + currentTokenDisplay() + " beyond end of expression");
            }
            return exp;
        }

        public Expression parseExpression()
        {
            throw needsEngine("XPathParser.parseExpression (parsing XPath)");
        }

        public Expression parseExprSingle()
        {
            throw needsEngine("XPathParser.parseExprSingle (parsing XPath)");
        }

        /// <summary>Parses a path of steps joined by "/" and "//" (see parse).</summary>
        protected internal virtual Expression parseRelativePath()
        {
            Expression exp = parseStep();
            while (t.currentToken == Token.SLASH || t.currentToken == Token.DSLASH)
            {
                if (t.currentToken == Token.DSLASH)
                {
                    exp = new SlashExpression(exp, new AxisExpression(AxisInfo.DESCENDANT_OR_SELF, null));
                    setLocation(exp);
                }
                nextToken();
                exp = new SlashExpression(exp, parseStep());
                setLocation(exp);
            }
            return exp;
        }

        private Expression parseStep()
        {
            Expression step;
            int axis = AxisInfo.CHILD;
            // Saxon also parses absolute paths, literals, variables and parenthesised and other
            // primary expressions here; a leading '/' or '//' and all of those fall to the default
            // case and throw NotSupportedException.
            switch (t.currentToken)
            {
                case Token.DOT:
                    nextToken();
                    step = new ContextItemExpression();
                    break;
                case Token.AT:
                case Token.AXIS:
                    axis = t.currentToken == Token.AT ? AxisInfo.ATTRIBUTE : AxisInfo.getAxisNumber(t.currentTokenValue);
                    nextToken();
                    if (t.currentToken != Token.NAME && t.currentToken != Token.STAR && t.currentToken != Token.PREFIXED_STAR)
                    {
                        throw needsEngine("XPathParser.parse (parsing XPath at " + currentTokenDisplay() + ")");
                    }
                    goto case Token.NAME;
                case Token.NAME:
                case Token.STAR:
                case Token.PREFIXED_STAR:
                    step = new AxisExpression(axis, parseNodeTest(AxisInfo.principalNodeType[axis]));
                    break;
                case Token.EOF:
                case Token.UNION:
                case Token.RSQB:
                    grumble("Unexpected token " + currentTokenDisplay() + " in path expression");
                    return null;
                default:
                    throw needsEngine("XPathParser.parse (parsing XPath at " + currentTokenDisplay() + ")");
            }
            setLocation(step);
            while (t.currentToken == Token.LSQB)
            {
                nextToken();
                // Saxon accepts any expression as a predicate; here only a bare integer is parsed,
                // so 'item[2]' becomes a FilterExpression on the literal 2.
                if (t.currentToken != Token.NUMBER)
                {
                    throw needsEngine("XPathParser.parse (parsing XPath at " + currentTokenDisplay() + ")");
                }
                Expression number = Literal.makeLiteral(IntegerValue.makeIntegerValue(BigInteger.Parse(t.currentTokenValue)));
                nextToken();
                if (t.currentToken != Token.RSQB)
                {
                    throw needsEngine("XPathParser.parse (parsing XPath at " + currentTokenDisplay() + ")");
                }
                nextToken();
                step = new FilterExpression(step, number);
                setLocation(step);
            }
            return step;
        }

        /// <summary>Parses a name, "*" or "prefix:*" as a test for nodes of the given kind.</summary>
        protected NodeTest parseNodeTest(int nodeType)
        {
            int token = t.currentToken;
            string value = t.currentTokenValue;
            nextToken();
            NamePool pool = env.getConfiguration().getNamePool();
            switch (token)
            {
                case Token.NAME:
                    StructuredQName name = makeStructuredQName(value, nodeType == Type.ELEMENT ? env.getDefaultElementNamespace() : "");
                    return new NameTest(nodeType, name.getURI(), name.getLocalPart(), pool);
                case Token.STAR:
                    return NodeKindTest.makeNodeKindTest(nodeType);
                case Token.PREFIXED_STAR:
                    string prefix = value.Substring(0, value.Length - 2);
                    string uri = env.getNamespaceResolver().getURIForPrefix(prefix, false);
                    if (uri == null)
                    {
                        grumble("Namespace prefix '" + prefix + "' has not been declared", "XPST0081");
                    }
                    return new NamespaceTest(pool, nodeType, uri);
                default:
                    throw needsEngine("XPathParser.parseNodeTest at " + Token.tokens[token]);
            }
        }

        public ItemType parseItemType()
        {
            throw needsEngine("XPathParser.parseItemType (parsing XPath)");
        }

        public SequenceType parseSequenceType(string input, StaticContext env)
        {
            throw needsEngine("XPathParser.parseSequenceType (parsing XPath)");
        }

        public static Expression makeInlineFunctionValue(XPathParser p, AnnotationList annotations,
            InlineFunctionDetails details, IList<UserFunctionParameter> parameters, SequenceType resultType, Expression body)
        {
            throw needsEngine("XPathParser.makeInlineFunctionValue");
        }
    }
}
