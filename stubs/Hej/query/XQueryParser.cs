// Plain stand-in for the core engine's XQueryParser: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.query
{
    /// <summary>The XQuery parser: an XPath parser set to the XQuery language. Parsing queries is engine work.</summary>
    public class XQueryParser : XPathParser
    {
        public XQueryParser(int languageVersion)
        {
            setLanguage(ParsedLanguage.XQUERY, languageVersion);
        }

        /// <summary>Parse a library module into the given module context.</summary>
        public void parseLibraryModule(string queryString, QueryModule env)
        {
            throw new NotSupportedException("XQuery parsing: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Parse a function declaration in a query prolog, after its annotations.</summary>
        public void parseFunctionDeclaration(AnnotationList annotations)
        {
            throw new NotSupportedException("XQuery parsing: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Make an expression that returns the string value of the given expression's result.</summary>
        public static Expression stringify(Expression exp, bool noNodeIfEmpty, StaticContext env)
        {
            throw new NotSupportedException("building a stringify expression: needs the full engine, which this stand-in does not contain");
        }
    }
}
