using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Impl.Dom;
using Xunit;

namespace Tests
{
    /// <summary>A result tree handed on as events becomes a System.Xml DOM.</summary>
    public class DomBuilderTests
    {
        [Fact]
        public void EventsBuildTheDocumentWithNamespacesAttributesAndMergedText()
        {
            DomBuilder builder = new DomBuilder();
            AttributeInfo att = new AttributeInfo(new NoNamespaceName("b"), BuiltInAtomicType.UNTYPED_ATOMIC, "1", Loc.NONE, 0);
            // Events must arrive in order: open, startDocument, a balanced element, endDocument,
            // close.
            builder.open();
            builder.startDocument(0);
            builder.startElement(new FingerprintedQName("p", "urn:x", "a"), Untyped.getInstance(),
                AttributeMap.fromList(new List<AttributeInfo> { att }), NamespaceMap.of("p", "urn:x"), Loc.NONE, 0);
            builder.characters(StringView.of("x"), Loc.NONE, 0);
            builder.characters(StringView.of("y"), Loc.NONE, 0);
            // The comment closes the text run, so the element holds one text node ("xy") and one
            // comment node.
            builder.comment(StringView.of("c"), Loc.NONE, 0);
            builder.endElement();
            builder.endDocument();
            builder.close();

            var doc = builder.getDocumentNode();
            // The prefix is declared from the NamespaceMap, and the untyped attribute keeps its
            // string value "1".
            Assert.Equal("<p:a xmlns:p=\"urn:x\" b=\"1\">xy<!--c--></p:a>", doc.OuterXml);
            // Adjacent text events end up as one text node.
            Assert.Equal(2, doc.DocumentElement.ChildNodes.Count);
        }
    }
}
