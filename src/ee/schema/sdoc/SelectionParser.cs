/*
 * Parses XPath expressions in the restricted subset used by identity-constraint selectors and
 * fields, and converts them into streaming patterns. parseSelector sets up the tokenizer and QName
 * parser and parses a union of relative paths. It then simplifies and type-checks the result
 * against a node context item, keeps it in optimizedExpression, and asks StreamingPatternMaker for
 * a pattern. The three parse methods form a recursive descent: a union of paths, a path of steps
 * joined by "/" or a leading ".//", and a step that is ".", a child step or an attribute step.
 * isFieldSubset is set on each call and decides whether attribute steps are allowed.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Type = Saxon.Hej.type.Type;
using static Saxon.Hej.expr.parser.Token;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class SelectionParser : XPathParser {

        /**
     * Analyze an expression in the selector/field XPath subset
     *
     * @param expression The expression to be parsed
     * @param env        The static context for analyzing the expression
     * @param isField    True if parsing a field
     * @return The analysed expression.
     * @throws XPathException if the expression contains a syntax or semantic error.
     */

    public Pattern parseSelector(String expression, StaticContext env, bool isField)  {
        // The parser and the tokenizer are both set to XPath language level 20.
        setLanguage(ParsedLanguage.XPATH, 20);
        this.env = env;
        charChecker = env.getConfiguration().getValidCharacterChecker();
        isFieldSubset = isField;

        // A fresh tokenizer and QName parser are created on every call, and prefixes resolve
        // through the namespace resolver of the env passed in.
        t = new Tokenizer();
        t.languageLevel = 20;
        QNameParser qp = new QNameParser(env.getNamespaceResolver());
        setQNameParser(qp);

        try {
            // Tokenizing errors are passed to grumble, so they are reported like this parser's own
            // syntax errors.
            t.tokenize(expression, 0, -1);
        } catch (XPathException err) {
            grumble(err.getMessage());
        }

        Expression exp = parseUnionExpression();
        // Leftover tokens are rejected. For example, "a/b c" stops at "c".
        if (t.currentToken != Token.EOF) {
            grumble("Unexpected token " + currentTokenDisplay() + " beyond end of expression");
        }
        exp.setLocation(makeLocation());
        exp.setRetainedStaticContext(env.makeRetainedStaticContext());
        
        ExpressionVisitor visitor = ExpressionVisitor.make(env);
        exp = exp.simplify().typeCheck(visitor,
            env.getConfiguration().makeContextItemStaticInfo(AnyNodeTest.getInstance(), true));

        // Holds the type-checked expression from the latest call, and getOptimizedExpression
        // returns it. The field stays null until parseSelector runs.
        optimizedExpression = exp;

        List<string> reasons = new List<string>();
        var sm = StreamingPatternMaker.makeStreamingPattern(exp, env.getConfiguration(), reasons);
        // When the expression cannot be made streamable, only the first reason is raised.
        if (reasons.Count != 0) {
            throw new XPathException(reasons[0]);
        }
        return sm;
    }

        /// <summary>
        /// Set by parseSelector and read by parseStepExpression. When false, selector rules apply
        /// and attribute steps are refused.
        /// </summary>
        internal bool isFieldSubset;
        internal Expression optimizedExpression;

        /**
     * Parse a union expression (the top level of the syntax tree for the selection language)
     *
     * @return the resulting subexpression
     * @throws net.sf.saxon.trans.XPathException
     *          if a static error is encountered
     */

    protected internal Expression parseUnionExpression() {
        Expression exp = parseRelativePath();
        while (t.currentToken == Token.UNION) {
            // The UNION token covers both "|" and the keyword "union". "a | b" is accepted, and "a
            // union b" is rejected.
            if (t.currentTokenValue.Equals("union")) {
                grumble("Union operator in the selector/field XPath subset must be written as '|'");
            }
            nextToken();
            // Unions are left-associative, so "a|b|c" becomes Venn(Venn(a, b), c).
            exp = new VennExpression(exp, Token.UNION, parseRelativePath());
            setLocation(exp);
        }
        return exp;
    }

        /// <summary>
        /// "//" is allowed only as the first operator, directly after ".". "a//b" is rejected.
        /// "//a" fails earlier, because parseStepExpression does not accept a leading "//".
        /// </summary>
        protected internal override Expression parseRelativePath() {
            bool first = true;
            Expression exp = parseStepExpression();
            while (t.currentToken == SLASH || t.currentToken == DSLASH) {
                if (t.currentToken == DSLASH && !(first && exp is ContextItemExpression)) {
                    grumble("The // operator can be used only at the start of the path, preceded by '.'");
                }
                first = false;
                int op = t.currentToken;
                nextToken();
                Expression step2 = parseStepExpression();
                if (op == SLASH) {
                    exp = new SlashExpression(exp, step2);
                } else {
                    AxisExpression ade = new AxisExpression(AxisInfo.DESCENDANT_OR_SELF, null);
                    setLocation(ade);
                    SlashExpression path = new SlashExpression(ade, step2);
                    setLocation(path);
                    // The "." is dropped, so ".//a" becomes descendant-or-self::node()/child::a. A
                    // later step, as in ".//a/b", wraps that path in another SlashExpression.
                    if (exp is ContextItemExpression) {
                        exp = path;
                    } else {
                        exp = new SlashExpression(exp, path);
                    }
                }
                setLocation(exp);
            }
            return exp;
        }

        /**
         * Parse a StepExpr (the lowest level of the syntax tree)
         *
         * @return the resulting subexpression
         * @throws net.sf.saxon.trans.XPathException
         *          if a static error is encountered
         */

        protected internal Expression parseStepExpression() {
            Expression step;
            switch (t.currentToken) {
                case DOT:
                    nextToken();
                    step = new ContextItemExpression();
                    setLocation(step);
                    return step;

                case STAR:
                case NAME:
                case PREFIXED_STAR:
                    // An unprefixed name, a wildcard or a prefixed wildcard defaults to the child
                    // axis with an element test.
                    step = new AxisExpression(AxisInfo.CHILD, parseNodeTest(Type.ELEMENT));
                    setLocation(step);
                    return step;

                case AT:
                    // "@x" is refused in a selector and allowed only in a field.
                    if (!isFieldSubset) {
                        grumble("The attribute axis cannot be used in a selector XPath");
                    }
                    nextToken();
                    switch (t.currentToken) {
                        case STAR:
                        case NAME:
                        case PREFIXED_STAR:
                            step = new AxisExpression(AxisInfo.ATTRIBUTE, parseNodeTest(Type.ATTRIBUTE));
                            setLocation(step);
                            return step;
                        default:
                            grumble("Unexpected token " + currentTokenDisplay() + " after axis name");
                            break;

                    }
                    break;

                case AXIS:
                    // An explicit axis must be child:: or attribute::. principalNodeType gives
                    // ELEMENT for child and ATTRIBUTE for attribute, and that type is used for the
                    // node test.
                    int axis = AxisInfo.getAxisNumber(t.currentTokenValue);
                    if (axis != AxisInfo.CHILD && axis != AxisInfo.ATTRIBUTE) {
                        grumble("Only the child and attribute axes are permitted");
                    }
                    if (axis == AxisInfo.ATTRIBUTE && !isFieldSubset) {
                        grumble("The attribute axis cannot be used in a selector XPath");
                    }
                    short nodeType = AxisInfo.principalNodeType[axis];
                    nextToken();
                    switch (t.currentToken) {
                        case STAR:
                        case NAME:
                        case PREFIXED_STAR:
                            Expression exp = new AxisExpression(axis, parseNodeTest(nodeType));
                            setLocation(exp);
                            return exp;
                        default:
                            grumble("Unexpected token " + currentTokenDisplay() + " after axis name");
                            break;
                    }
                    break;

                default:
                    grumble("Unexpected token " + currentTokenDisplay() + " in path expression");
                    break;
            }
            return null;
        }

    public Expression getOptimizedExpression() {
        return optimizedExpression;
    }


    }


}
