/*
 * Extends the XQuery parser with the Update syntax. A flag fixed at construction decides whether
 * update keywords are parsed by UpdateParser or passed on to the base extension. It also parses
 * the "declare revalidation" prolog declaration, which is allowed only once, and declarations of
 * updating functions.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.query;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using System;

namespace Saxon.Eej.ee.update
{

    public class XQueryParserExtensionEE : Saxon.Eej.expr.XQueryParserExtensionPE
    {
        /// <summary>
        /// Set once from the constructor; when false, update expressions are not recognised and a
        /// revalidation declaration is reported through grumble.
        /// </summary>
        bool acceptUpdateSyntax = false;
        /// <summary>
        /// Tracks whether a revalidation declaration has already been seen by this extension
        /// instance, so that a second one raises XUST0003.
        /// </summary>
        bool foundRevalidationDeclaration;

        public XQueryParserExtensionEE(bool updating)
        {
            this.acceptUpdateSyntax = updating;
        }

        public override void parseRevalidationDeclaration(XQueryParser p)
        {
            checkXQueryUpdate(p);
            if (foundRevalidationDeclaration)
            {
                p.grumble("declare revalidation appears more than once", "XUST0003");
            }
            foundRevalidationDeclaration = true;
            p.nextToken();
            p.expect(Token.NAME);
            int mode;
            if ("strict".Equals(p.getTokenizer().currentTokenValue))
            {
                mode = Validation.STRICT;
            }
            else if ("lax".Equals(p.getTokenizer().currentTokenValue))
            {
                mode = Validation.LAX;
            }
            else if ("skip".Equals(p.getTokenizer().currentTokenValue))
            {
                mode = Validation.SKIP;
            }
            else
            {
                // After grumble the mode falls back to SKIP, so the static context still receives
                // a valid mode.
                p.grumble("revalidation mode must be 'strict', 'lax', or 'skip'");
                mode = Validation.SKIP;
            }

            ((QueryModule)p.getStaticContext()).setRevalidationMode(mode);
            p.nextToken();
        }

        public override void parseUpdatingFunctionDeclaration(XQueryParser p)
        {
            // An updating function is an ordinary function declaration that carries an UPDATING
            // annotation.
            p.parseFunctionDeclaration(AnnotationList.singleton(new Annotation(Annotation.UPDATING)));
        }

        /// <exception cref="XPathException" />
        protected internal override Expression parseExtendedExprSingle(XPathParser p)
        {
            // Each update keyword token dispatches to the matching UpdateParser method, which is
            // entered with that token still current.
            if (acceptUpdateSyntax)
            {
                switch (p.getTokenizer().currentToken)
                {
                    case Token.INSERT_NODE:
                        return UpdateParser.parseInsertExpression(p);
                    case Token.DELETE_NODE:
                        return UpdateParser.parseDeleteExpression(p);
                    case Token.REPLACE_NODE:
                        return UpdateParser.parseReplaceNodeExpression(p);
                    case Token.REPLACE_VALUE:
                        return UpdateParser.parseReplaceValueExpression(p);
                    case Token.RENAME_NODE:
                        return UpdateParser.parseRenameExpression(p);
                    case Token.COPY:
                        return UpdateParser.parseTransformExpression(p);
                    default:
                        break;
                }
            }
            // This path handles all other tokens, and update tokens too when update syntax is off.
            return base.parseExtendedExprSingle(p);
        }

        /// <exception cref="XPathException" />
        private void checkXQueryUpdate(XPathParser p)
        {
            if (!acceptUpdateSyntax)
            {
                p.grumble("XQuery update syntax encountered in a non-updating query");
            }
        }
    }

}
