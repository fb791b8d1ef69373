/*
 * Recognizes short XPath expressions from their token sequence and builds the expression tree
 * directly, without the general parser. The static constructor fills a shared table that maps a
 * packed token signature (one byte per token kind, built by key) to a maker lambda. Each maker
 * turns the token values and the static context into an Expression, or returns null to decline.
 * parse tokenizes the text up to the terminator and packs the token kinds into a key. It then
 * looks up and runs the maker and gives the result the containing location. Any null result or
 * XPathException along the way makes parse return null. Helpers resolve lexical QNames against the
 * static context and turn number tokens into numeric literals.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.DataModel;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.optim
{

    /// <summary>
    /// A QuickXPathParser is an implementation of the XPathParser.Accelerator service interface. At the point where
    /// an expression is about to be parsed, the parser calls the parse() method, which may attempt to parse
    /// complete expressions, or subexpressions, using specialist code, returning the resulting expression if successful.
    /// </summary>

    public class QuickXPathParser : XPathParser.Accelerator
    {



        /// <summary>
        /// A map of expression types (represented by the "signatrue" of a sequence of tokens, each one encoded
        /// within a single byte) against an ExpressionMaker object that knows how to construct an expression
        /// of that type.
        /// </summary>

        private static readonly IDictionary<long, ExpressionMaker> patterns;


        /// <summary>
        /// Each table entry is keyed on token kinds only. The token values (names, literal text,
        /// numbers) reach the maker as strings in a list, at the same positions as their kinds in
        /// the key, so tokens[1] of "$A" is the name A.
        /// </summary>
        static QuickXPathParser()
        {
            patterns = new Dictionary<long, ExpressionMaker>();

            // Expressions consisting of one or two simple tokens

            patterns[key(Token.LPAR, Token.RPAR)] = (tokens, env) => Literal.makeLiteral(EmptySequence.getInstance());
            // "[]" yields the same empty array constant as "array {}" below.
            patterns[key(Token.LSQB, Token.RSQB)] = (tokens, env) => Literal.makeLiteral(SimpleArrayItem.EMPTY_ARRAY);
            patterns[key(Token.DOT)] = (tokens, env) => new ContextItemExpression();
            patterns[key(Token.DOTDOT)] = (tokens, env) => new AxisExpression(AxisInfo.PARENT, AnyNodeTest.getInstance());
            patterns[key(Token.STAR)] = (tokens, env) => new AxisExpression(AxisInfo.CHILD, NodeKindTest.ELEMENT);
            // tokens[0] is the literal's value as produced by the tokenizer, and it is wrapped as
            // a string literal.
            patterns[key(Token.STRING_LITERAL)] = (tokens, env) => Literal.makeLiteral(StringValue.makeStringValue(tokens[0]));
            // toNumericLiteral returns null for a value that parses to NaN, and parse then passes
            // that null back as a refusal.
            patterns[key(Token.NUMBER)] = (tokens, env) => toNumericLiteral(tokens[0]);
            // A lone "/" becomes the root expression.
            patterns[key(Token.SLASH)] = (tokens, env) => new RootExpression();

            // Two-token expressions

            // A node kind test such as node() or text()

            patterns[key(Token.NODEKIND, Token.RPAR)] = (tokens, env) =>
            {
                // The NODEKIND token value is the kind name before the parenthesis, e.g. "text"
                // for text(). Any kind name not listed below returns null, so those tests are left
                // to the full parser.
                string kind = tokens[0];
                NodeTest test = null;
                switch (kind)
                {
                    case "node":
                        test = AnyNodeTest.getInstance();
                        break;
                    case "element":
                        test = NodeKindTest.ELEMENT;
                        break;
                    case "text":
                        test = NodeKindTest.TEXT;
                        break;
                    case "comment":
                        test = NodeKindTest.COMMENT;
                        break;
                    case "processing-instruction":
                        test = NodeKindTest.PROCESSING_INSTRUCTION;
                        break;
                    default:
                        return null;
                }

                // A bare kind test is a child-axis step, so text() is built as child::text().
                return new AxisExpression(AxisInfo.CHILD, test);
            };

            // $A

            patterns[key(Token.DOLLAR, Token.NAME)] = (tokens, env) =>
            {
                // verifyQName passes no default element or function namespace, unlike the other
                // two resolvers. Any XPathException raised while resolving or binding is caught in
                // parse and turned into a null result.
                var qName = verifyQName(tokens[1], env);
                return env.bindVariable(qName);
            };

            // @A

            patterns[key(Token.AT, Token.NAME)] = (tokens, env) =>
            {
                var qName = verifyQName(tokens[1], env);
                // Attribute names are resolved with verifyQName, so the default element namespace
                // is never applied to them.
                return new AxisExpression(AxisInfo.ATTRIBUTE, new NameTest(Type.ATTRIBUTE, qName.getURI(), qName.getLocalPart(), env.getConfiguration().getNamePool()));
            };

            // @*

            patterns[key(Token.AT, Token.STAR)] = (tokens, env) => {
                return new AxisExpression(AxisInfo.ATTRIBUTE, NodeKindTest.ATTRIBUTE);
            };

            // A

            patterns[key(Token.NAME)] = (tokens, env) =>
            {
                // The shortcut applies only when unprefixed element names take the default element
                // namespace. Under any other policy it declines, because the NameTest built here
                // could not express that policy.
                if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE)
                {
                    return null;
                }
                // verifyElementQName applies the default element namespace, e.g. "item" with
                // default namespace U becomes the test for {U}item on the child axis.
                var qName = verifyElementQName(tokens[0], env);
                return new AxisExpression(AxisInfo.CHILD, new NameTest(Type.ELEMENT, qName.getURI(), qName.getLocalPart(), env.getConfiguration().getNamePool()));
            };

            // map {}, array {}

            patterns[key(Token.KEYWORD_CURLY, Token.RCURLY)] = (tokens, env) =>
            {
                // The KEYWORD_CURLY token value is the keyword before the brace. "map {}" gives an
                // empty map literal and "array {}" an empty array literal. Any other keyword
                // declines.
                string name = tokens[0];
                if (name.Equals("map"))
                {
                    return Literal.makeLiteral(new ImmMap());

                }
                else if (name.Equals("array"))
                {
                    return Literal.makeLiteral(SimpleArrayItem.EMPTY_ARRAY);
                }
                return null;
            };

            // A() - function with no arguments supplied explicitly by the user

            patterns[key(Token.FUNCTION, Token.RPAR)] = (tokens, env) =>
            {
                var qName = verifyFunctionQName(tokens[0], env);
                // bind fills reasons when it cannot match, but the list is not read here. Whatever
                // bind returns becomes the result, and a null from bind becomes a null from parse.
                IList<string> reasons = new List<string>();
                // The arity in SymbolicName.F must equal the argument count. Here it is 0 with an
                // empty argument array.
                return env.getFunctionLibrary().bind(new SymbolicName.F(qName, 0), new Expression[0], env, reasons);
            };

            // A(.)

            patterns[key(Token.FUNCTION, Token.DOT, Token.RPAR)] = (tokens, env) =>
            {
                var qName = verifyFunctionQName(tokens[0], env);
                IList<string> reasons = new List<string>();
                Expression cie = new ContextItemExpression();
                // parse sets a location only on the outermost expression it returns, so each inner
                // argument built by a maker sets its own location.
                cie.setLocation(env.getContainingLocation());
                return env.getFunctionLibrary().bind(new SymbolicName.F(qName, 1), new Expression[] { cie }, env, reasons);
            };

            // A(B)

            patterns[key(Token.FUNCTION, Token.NAME, Token.RPAR)] = (tokens, env) =>
            {
                // The argument B is an unprefixed element step, so the same policy check as for a
                // bare name is needed.
                if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE)
                {
                    return null;
                }

                var fName = verifyFunctionQName(tokens[0], env);

                // B becomes a child element step, e.g. count(item) is bound as count(child::item)
                // with arity 1.
                var qName = verifyElementQName(tokens[1], env);
                IList<string> reasons = new List<string>();
                Expression arg0 = new AxisExpression(AxisInfo.CHILD, new NameTest(Type.ELEMENT, qName.getURI(), qName.getLocalPart(), env.getConfiguration().getNamePool()));
                arg0.setLocation(env.getContainingLocation());
                return env.getFunctionLibrary().bind(new SymbolicName.F(fName, 1), new Expression[] { arg0 }, env, reasons);
            };

            // A($B)

            patterns[key(Token.FUNCTION, Token.DOLLAR, Token.NAME, Token.RPAR)] = (tokens, env) =>
            {
                // The variable is bound before the function name is resolved. A failure in either
                // step ends in the XPathException catch in parse.
                var qName = verifyQName(tokens[2], env);
                Expression arg0 = env.bindVariable(qName);
                arg0.setLocation(env.getContainingLocation());

                var fName = verifyFunctionQName(tokens[0], env);
                IList<string> reasons = new List<string>();
                return env.getFunctionLibrary().bind(new SymbolicName.F(fName, 1), new Expression[] { arg0 }, env, reasons);
            };


            // A(@B)

            patterns[key(Token.FUNCTION, Token.AT, Token.NAME, Token.RPAR)] = (tokens, env) =>
            {
                var qName = verifyQName(tokens[2], env);
                Expression arg0 = new AxisExpression(AxisInfo.ATTRIBUTE, new NameTest(Type.ATTRIBUTE, qName.getURI(), qName.getLocalPart(), env.getConfiguration().getNamePool()));
                arg0.setLocation(env.getContainingLocation());

                var fName = verifyFunctionQName(tokens[0], env);
                IList<string> reasons = new List<string>();
                return env.getFunctionLibrary().bind(new SymbolicName.F(fName, 1), new Expression[] { arg0 }, env, reasons);
            };

            // A('B')

            patterns[key(Token.FUNCTION, Token.STRING_LITERAL, Token.RPAR)] = (tokens, env) =>
            {
                // The string literal argument is passed as a literal expression, e.g. f('x') binds
                // f with arity 1 and argument "x".
                Expression arg0 = Literal.makeLiteral(StringValue.makeStringValue(tokens[1]));
                arg0.setLocation(env.getContainingLocation());

                var fName = verifyFunctionQName(tokens[0], env);
                IList<string> reasons = new List<string>();
                return env.getFunctionLibrary().bind(new SymbolicName.F(fName, 1), new Expression[] { arg0 }, env, reasons);
            };


            // A/B - e.g. ages/person, but not ident(.)/key

            patterns[key(Token.NAME, Token.SLASH, Token.NAME)] = (tokens, env) =>
            {
                // Both names are unprefixed element steps, so the policy check guards both of
                // them.
                if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE)
                {
                    return null;
                }
                var aName = verifyElementQName(tokens[0], env);

                Expression axis = new AxisExpression(AxisInfo.CHILD, new NameTest(Type.ELEMENT, aName.getURI(), aName.getLocalPart(), env.getConfiguration().getNamePool()));
                axis.setLocation(env.getContainingLocation());

                var bName = verifyElementQName(tokens[2], env);

                Expression east = new AxisExpression(AxisInfo.CHILD, new NameTest(Type.ELEMENT, bName.getURI(), bName.getLocalPart(), env.getConfiguration().getNamePool()));
                east.setLocation(env.getContainingLocation());


                // The result is child::A/child::B, e.g. ages/person selects person children of
                // ages children of the context node.
                return new SlashExpression(axis, east);
            };

            // A|B

            patterns[key(Token.NAME, Token.UNION, Token.NAME)] = (tokens, env) =>
            {
                if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE)
                {
                    return null;
                }
                var aName = verifyElementQName(tokens[0], env);
                Expression axis = new AxisExpression(AxisInfo.CHILD, new NameTest(Type.ELEMENT, aName.getURI(), aName.getLocalPart(), env.getConfiguration().getNamePool()));
                axis.setLocation(env.getContainingLocation());

                var bName = verifyElementQName(tokens[2], env);
                Expression east = new AxisExpression(AxisInfo.CHILD, new NameTest(Type.ELEMENT, bName.getURI(), bName.getLocalPart(), env.getConfiguration().getNamePool()));
                east.setLocation(env.getContainingLocation());

                // Both operands are child element steps combined with the UNION operator, e.g.
                // a|b.
                return new VennExpression(axis, Token.UNION, east);
            };

            // A/@B

            patterns[key(Token.NAME, Token.SLASH, Token.AT, Token.NAME)] = (tokens, env) =>
            {
                if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE)
                {
                    return null;
                }
                var aName = verifyElementQName(tokens[0], env);
                Expression axis = new AxisExpression(AxisInfo.CHILD, new NameTest(Type.ELEMENT, aName.getURI(), aName.getLocalPart(), env.getConfiguration().getNamePool()));
                axis.setLocation(env.getContainingLocation());

                // The element part uses the default element namespace, but the attribute part
                // after "@" is resolved without it.
                var bName = verifyQName(tokens[3], env);
                Expression east = new AxisExpression(AxisInfo.ATTRIBUTE, new NameTest(Type.ATTRIBUTE, bName.getURI(), bName.getLocalPart(), env.getConfiguration().getNamePool()));
                east.setLocation(env.getContainingLocation());


                return new SlashExpression(axis, east);
            };


            // $A/@B

            patterns[key(Token.DOLLAR, Token.NAME, Token.SLASH, Token.AT, Token.NAME)] = (tokens, env) =>
            {

                var aName = verifyQName(tokens[1], env);
                // The bound variable is the left operand of the slash, and the attribute step is
                // evaluated against each item it yields.
                Expression axis = env.bindVariable(aName);
                axis.setLocation(env.getContainingLocation());


                var bName = verifyQName(tokens[4], env);
                Expression east = new AxisExpression(AxisInfo.ATTRIBUTE, new NameTest(Type.ATTRIBUTE, bName.getURI(), bName.getLocalPart(), env.getConfiguration().getNamePool()));
                east.setLocation(env.getContainingLocation());


                return new SlashExpression(axis, east);
            };

            // $A[1]

            patterns[key(Token.DOLLAR, Token.NAME, Token.LSQB, Token.NUMBER, Token.RSQB)] = (tokens, env) =>
            {
                var aName = verifyQName(tokens[1], env);
                Expression item = env.bindVariable(aName);
                item.setLocation(env.getContainingLocation());

                // The predicate is compared as token text, so only the exact string "1" takes the
                // FirstItemExpression path. "2" or "1.0" build a general FilterExpression with a
                // numeric literal instead.
                if (tokens[3].Equals("1"))
                {
                    return FirstItemExpression.makeFirstItemExpression(item);
                }

                Expression filter = toNumericLiteral(tokens[3]);
                filter.setLocation(env.getContainingLocation());
                return new FilterExpression(item, filter);
            };

            // $A?B

            patterns[key(Token.DOLLAR, Token.NAME, Token.QMARK, Token.NAME)] = (tokens, env) =>
            {
                var aName = verifyQName(tokens[1], env);
                Expression item = env.bindVariable(aName);
                item.setLocation(env.getContainingLocation());

                // The lookup key must be an NCName, so a prefixed name such as a:b declines here.
                if (!NameChecker.isValidNCName(tokens[3]))
                {
                    return null;
                }
                return new LookupExpression(item, new StringLiteral(tokens[3]));
            };

            // $A = "literal"

            patterns[key(Token.DOLLAR, Token.NAME, Token.EQUALS, Token.STRING_LITERAL)] = (tokens, env) =>
            {
                // In backwards-compatible mode comparison and arithmetic follow XPath 1.0 rules.
                // This maker and the four that follow decline there, because the nodes they build
                // use the 2.0 semantics.
                if (env.isInBackwardsCompatibleMode())
                {
                    return null;
                }
                var aName = verifyQName(tokens[1], env);
                Expression item = env.bindVariable(aName);
                item.setLocation(env.getContainingLocation());

                Expression filter = new StringLiteral(tokens[3]);
                filter.setLocation(env.getContainingLocation());
                // GeneralComparison20 compares with existential semantics: $A = "x" is true if any
                // item of $A equals "x".
                return new GeneralComparison20(item, Token.EQUALS, filter);
            };

            // $A != "literal"

            patterns[key(Token.DOLLAR, Token.NAME, Token.NE, Token.STRING_LITERAL)] = (tokens, env) =>
            {
                if (env.isInBackwardsCompatibleMode())
                {
                    return null;
                }
                var aName = verifyQName(tokens[1], env);
                Expression item = env.bindVariable(aName);
                item.setLocation(env.getContainingLocation());

                Expression filter = new StringLiteral(tokens[3]);
                filter.setLocation(env.getContainingLocation());
                return new GeneralComparison20(item, Token.NE, filter);
            };

            // $A = literal

            patterns[key(Token.DOLLAR, Token.NAME, Token.EQUALS, Token.NUMBER)] = (tokens, env) =>
            {
                if (env.isInBackwardsCompatibleMode())
                {
                    return null;
                }
                var aName = verifyQName(tokens[1], env);
                Expression item = env.bindVariable(aName);
                item.setLocation(env.getContainingLocation());

                Expression filter = toNumericLiteral(tokens[3]);
                filter.setLocation(env.getContainingLocation());
                return new GeneralComparison20(item, Token.EQUALS, filter);
            };

            // $A != literal

            patterns[key(Token.DOLLAR, Token.NAME, Token.NE, Token.NUMBER)] = (tokens, env) =>
            {
                if (env.isInBackwardsCompatibleMode())
                {
                    return null;
                }
                var aName = verifyQName(tokens[1], env);
                Expression item = env.bindVariable(aName);
                item.setLocation(env.getContainingLocation());

                Expression filter = toNumericLiteral(tokens[3]);
                filter.setLocation(env.getContainingLocation());
                return new GeneralComparison20(item, Token.NE, filter);
            };

            // $A + literal

            patterns[key(Token.DOLLAR, Token.NAME, Token.PLUS, Token.NUMBER)] = (tokens, env) =>
            {
                if (env.isInBackwardsCompatibleMode())
                {
                    return null;
                }
                var aName = verifyQName(tokens[1], env);
                Expression item = env.bindVariable(aName);
                item.setLocation(env.getContainingLocation());

                Expression filter = toNumericLiteral(tokens[3]);
                filter.setLocation(env.getContainingLocation());
                // Only the form variable plus number is recognized. A number on the left or any
                // other operator does not match a key.
                return new ArithmeticExpression(item, Token.PLUS, filter);
            };

            // axis::A

            patterns[key(Token.AXIS, Token.NAME)] = (tokens, env) => {
                // The AXIS token value is the axis name, and getAxisNumber turns it into the index
                // used by isForwards.
                int axis = AxisInfo.getAxisNumber(tokens[0]);
                // Reverse axes are declined, and so are attribute and namespace axes, because the
                // NameTest built below always tests element names.
                if (!AxisInfo.isForwards[axis] || axis == AxisInfo.ATTRIBUTE || axis == AxisInfo.NAMESPACE)
                {
                    return null;
                }
                if (env.getUnprefixedElementMatchingPolicy() != UnprefixedElementMatchingPolicy.DEFAULT_NAMESPACE)
                {
                    return null;
                }
                var a = verifyElementQName(tokens[1], env);
                return new AxisExpression(axis, new NameTest(Type.ELEMENT, a.getURI(), a.getLocalPart(), env.getConfiguration().getNamePool()));

            };
        }

        /// <summary>
        /// There is no instance state, since the pattern table is static and shared by all
        /// instances.
        /// </summary>
        public QuickXPathParser()
        {
        }



        /// <summary>
        /// tokens holds the token values in source order, at the positions matching the token kinds
        /// in the key.
        /// </summary>
        private delegate Expression ExpressionMaker(IList<string> tokens, StaticContext env);



        /// <summary>
        /// Attempt to parse an entire XPath expression, or a subexpression, in situations where performance is
        /// critical. Only short expressions made up of a few tokens that match one of a set of known patterns
        /// are recognized.
        /// </summary>
        /// <param name="t">a Tokenizer, responsible for breaking the input down into tokens</param>
        /// <param name="env">the static context</param>
        /// <param name="expression">the expression text to be optimized</param>
        /// <param name="start">the start position of the subexpression within the expression string, usually zero</param>
        /// <param name="terminator">the token that terminates the subexpression</param>
        /// <returns>the parsed expression, or null if the expression cannot be parsed. The Expression is guaranteed
        /// to have a valid location (the start position of the expression)</returns>

        public Expression parse(Tokenizer t, StaticContext env, string expression, int start, int terminator)
        {
            // Remaining text longer than 30 characters from start declines at once, unless the
            // terminator is RCURLY. The length counts to the end of the whole string, not just the
            // subexpression. For example, start 0 with 40 characters and terminator EOF returns
            // null.
            if (expression.Length - start > 30 && terminator != Token.RCURLY)
            {
                return null;
            }
            try
            {
                t.tokenize(expression, start, -1);
                IList<int> tokens = new List<int>();
                IList<string> tokenValues = new List<string>();
                while (t.currentToken != Token.EOF && t.currentToken != terminator)
                {
                    // The count is checked before each add, so up to seven tokens are collected
                    // and an eighth makes parse decline. Seven bytes fit in the 64-bit key.
                    if (tokens.Count > 6)
                    {
                        return null;
                    }
                    tokens.Add(t.currentToken);
                    tokenValues.Add(t.currentTokenValue);
                    t.next();
                    if (t.currentToken == Token.RCURLY)
                    {
                        t.lookAhead();
                    }
                }
                // The loop also stops at EOF. If the expected terminator was never reached, the
                // text is not a complete subexpression of the kind requested, so parse declines.
                if (t.currentToken != terminator)
                {
                    return null;
                }
                // The kinds are packed in order, e.g. $x gives (DOLLAR << 8) + NAME. This is the
                // same number the static table computed for that entry.
                var key = QuickXPathParser.key(tokens);
                ExpressionMaker m = MapUtils.Get(patterns, key);
                if (m == null)
                {
                    return null;
                }
                else
                {
                    // The maker sees only the token values, because the kinds are fixed by the key
                    // that selected it. It may still return null to decline.
                    var exp = m.Invoke(tokenValues, env);
                    if (exp != null)
                    {
                        // The whole expression takes the static context's containing location,
                        // which meets the location promise in the summary above.
                        exp.setLocation(env.getContainingLocation());
                    }
                    return exp;
                }
            }
            catch (XPathException)
            {
                // An XPathException from name resolution, variable binding or tokenizing gives the
                // same null result as an unrecognized pattern.
                return null;
            }
        }

        /**
         * Encode a sequence of tokens as a single number - the token sequence being expeccted to recur
         * commonly.
         * @param tokens the tokens to be encoded
         * @return the encoded integer (with up to 8 tokens encoded using 1 byte per token)
         */

        private static long key(IList<int> tokens)
        {
            // Each token kind goes into its own byte, e.g. [a, b, c] becomes (a << 16) + (b << 8)
            // + c. Keys stay distinct only while every token code is below 256 and at most eight
            // tokens are packed.
            long k = 0;
            foreach (int m in tokens)
            {
                k = (k << 8) + m;
            }

            return k;
        }
		
		/// <summary>
		/// This overload is used by the static table and uses the same arithmetic as the list
		/// version, so table keys and runtime keys agree.
		/// </summary>
		private static long key(params int[] tokens) {
			long k = 0;
			foreach (int m in tokens) {
				k = (k << 8) + m;
			}

			return k;
		}

        private static StructuredQName verifyQName(string name, StaticContext env)
        {
            var qp = new QNameParser(env.getNamespaceResolver());
            // This differs from the two resolvers below only in the default namespace argument
            // given to the parser. The namespace resolver comes from the static context in every
            // case.
            return qp.parse(name, "");
        }

        private static StructuredQName verifyElementQName(string name, StaticContext env)
        {
            var qp = new QNameParser(env.getNamespaceResolver());
            // Unprefixed element names take the static context's default element namespace.
            return qp.parse(name, env.getDefaultElementNamespace());

        }

        private static StructuredQName verifyFunctionQName(string name, StaticContext env)
        {
            var qp = new QNameParser(env.getNamespaceResolver());
            // Unprefixed function names take the static context's default function namespace.
            return qp.parse(name, env.getDefaultFunctionNamespace());
        }

        private static Expression toNumericLiteral(string value)
        {
            NumericValue val = NumericValue.parseNumber(value);
            // A numeric token that parses to NaN is refused with null rather than turned into a
            // literal.
            if (val.isNaN())
            {
                return null;
            }
            return Literal.makeLiteral(val);
        }


	}
}
