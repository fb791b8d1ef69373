/*
 * Adds XQuery prolog handling to the Saxon syntax extensions. It reports the namespace URIs
 * reserved in XQuery 3.1 and parses a type alias declaration, registering the alias with the
 * package's type alias manager.
 */
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.expr
{
	public class XQueryParserExtensionPE : SaxonSyntaxExtension
	{

    protected internal bool isReservedInQuery(string uri)
    {
			return NamespaceConstant.isReservedInQuery31(uri);
		}



		/// <exception cref="XPathException">If a static error is found</exception>

		public override void parseTypeAliasDeclaration(XQueryParser p)
		{
			// Reads the alias name, then '=', then an item type; expect reports any other token as
			// a static error.
			p.nextToken();
			p.expect(Token.NAME);
			StructuredQName name = p.makeStructuredQName(p.getTokenizer().currentTokenValue, "");
			p.nextToken();
			p.expect(Token.EQUALS);
			p.nextToken();
			ItemType suppliedType = p.parseItemType();
			p.getStaticContext().getPackageData().obtainTypeAliasManager().registerTypeAlias(name, suppliedType);
		}
	}

}
