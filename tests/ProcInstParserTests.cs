using Saxon.Hej.trans;
using Saxon.Impl.Helpers;
using Xunit;

namespace Tests
{
    /// <summary>Pseudo-attributes in processing-instruction data, as in xml-stylesheet.</summary>
    public class ProcInstParserTests
    {
        [Fact]
        public void FindsQuotedPseudoAttributesAndPrefixedNames()
        {
            // Both quote styles are accepted in the same data.
            string data = "type=\"text/xsl\" href='style.xsl'";
            Assert.Equal("style.xsl", ProcInstParser.getPseudoAttribute(data, "href"));
            Assert.Equal("text/xsl", ProcInstParser.getPseudoAttribute(data, "type"));
            // A name that is absent gives null rather than an error.
            Assert.Null(ProcInstParser.getPseudoAttribute(data, "media"));
            // A prefix that no namespace declares is read through the colon substitute.
            Assert.Equal("a:b", ProcInstParser.getPseudoAttribute("x:y='a:b'", "x:y"));
        }

        [Fact]
        public void UnquotedValueIsASyntaxError()
        {
            // A value must be quoted, or parsing fails with SXCH0005.
            XPathException e = Assert.Throws<XPathException>(() => ProcInstParser.getPseudoAttribute("href=style.xsl", "href"));
            Assert.Equal("SXCH0005", e.getErrorCodeLocalPart());
        }
    }
}
