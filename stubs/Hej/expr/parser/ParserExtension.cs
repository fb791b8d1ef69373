// Plain stand-in for the core engine's ParserExtension class: only the members that src/ uses.
using Saxon.Hej.trans;
using Saxon.Hej.query;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the hooks through which syntax extensions are parsed. Without an
    /// extension, each construct is a static error.</summary>
    public class ParserExtension
    {
        private static void notAvailable(string construct)
        {
            throw new XPathException(construct + " is not available: it needs syntax extensions", "XPST0003");
        }

        public virtual Expression parseTypePattern(XPathParser p)
        {
            notAvailable("A type pattern");
            return null;
        }

        public virtual Expression parseDotFunction(XPathParser p)
        {
            notAvailable("A dot function");
            return null;
        }

        public virtual Expression parseUnderscoreFunction(XPathParser p)
        {
            notAvailable("An underscore function");
            return null;
        }

        public virtual Expression bindNumericParameterReference(XPathParser p)
        {
            notAvailable("A numeric parameter reference");
            return null;
        }

        protected internal virtual Expression parseForMemberExpression(XPathParser p)
        {
            notAvailable("A 'for member' expression");
            return null;
        }

        protected internal virtual Expression parseExtendedExprSingle(XPathParser p)
        {
            return null;
        }

        public virtual void handleExternalFunctionDeclaration(XQueryParser p, XQueryFunction func)
        {
            notAvailable("An external function declaration");
        }

        public virtual void parseRevalidationDeclaration(XQueryParser p)
        {
            notAvailable("A revalidation declaration");
        }

        public virtual void parseUpdatingFunctionDeclaration(XQueryParser p)
        {
            notAvailable("An updating function declaration");
        }

        public virtual void parseTypeAliasDeclaration(XQueryParser p)
        {
            notAvailable("A type alias declaration");
        }
    }
}
