// Plain stand-in for the core engine's ParserExtension class: only the members that src/ uses.
using Saxon.Hej.trans;
using Saxon.Hej.query;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the hooks through which syntax extensions are parsed. Without an
    /// extension, each construct is a static error.</summary>
    public class ParserExtension
    {
        private static XPathException notAvailable(string construct)
        {
            // The error carries no position here; the engine raises these through the parser,
            // which adds the current location.
            return new XPathException(construct + " is not available: it needs syntax extensions", "XPST0003");
        }

        public virtual Expression parseTypePattern(XPathParser p)
        {
            throw notAvailable("A type pattern");
        }

        public virtual Expression parseDotFunction(XPathParser p)
        {
            throw notAvailable("A dot function");
        }

        public virtual Expression parseUnderscoreFunction(XPathParser p)
        {
            throw notAvailable("An underscore function");
        }

        public virtual Expression bindNumericParameterReference(XPathParser p)
        {
            throw notAvailable("A numeric parameter reference");
        }

        protected internal virtual Expression parseForMemberExpression(XPathParser p)
        {
            throw notAvailable("A 'for member' expression");
        }

        protected internal virtual Expression parseExtendedExprSingle(XPathParser p)
        {
            return null;
        }

        public virtual void handleExternalFunctionDeclaration(XQueryParser p, XQueryFunction func)
        {
            throw notAvailable("An external function declaration");
        }

        public virtual void parseRevalidationDeclaration(XQueryParser p)
        {
            throw notAvailable("A revalidation declaration");
        }

        public virtual void parseUpdatingFunctionDeclaration(XQueryParser p)
        {
            throw notAvailable("An updating function declaration");
        }

        public virtual void parseTypeAliasDeclaration(XQueryParser p)
        {
            throw notAvailable("A type alias declaration");
        }
    }
}
