/*
 * Exercises the validator's -report, -xsiloc and -dtd options on small schemas and documents
 * placed in a folder by Licensed.Folder. Each test checks the exit code and log that Licensed.Run
 * returns, and for -report it also checks the XML report that was written.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The validator's -report, -xsiloc and -dtd options, through Validate.doValidate behind the licence check.</summary>
    public class ValidatorOptionTests
    {
        private const string Xs = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'";
        private const string Xsi = "xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'";
        /// <summary>
        /// Root r must hold at least one a typed xs:int, so text that is not an integer is invalid,
        /// and its attribute e, typed xs:ENTITY, must name an unparsed entity.
        /// </summary>
        private const string Schema = Xs + "><xs:element name='r'><xs:complexType><xs:sequence>" +
            "<xs:element name='a' type='xs:int' maxOccurs='unbounded'/></xs:sequence>" +
            "<xs:attribute name='e' type='xs:ENTITY'/></xs:complexType></xs:element></xs:schema>";

        [Fact]
        public void ReportHoldsEachErrorAndNamesTheSchema()
        {
            string dir = Licensed.Folder("s.xsd", Schema, "good.xml", "<r><a>1</a></r>",
                "bad.xml", "<r>\n <a>x</a>\n <a>y</a>\n</r>");
            XNamespace v = "http://saxon.sf.net/ns/validation";
            Assert.Equal(1, Licensed.Run(dir, "-xsd:s.xsd", "-report:r.xml", "bad.xml").code);
            var errors = XDocument.Load(Path.Combine(dir, "r.xml")).Descendants(v + "error").ToList();
            Assert.Equal(new[] { "2", "3" }, errors.Select(e => (string)e.Attribute("line")));
            Assert.Equal("3", (string)errors[1].Attribute("column"));
            // The path names the second a child of r, with an empty namespace written as Q{}.
            Assert.Equal("/Q{}r[1]/Q{}a[2]", (string)errors[1].Attribute("path"));
            Assert.Equal("cvc-type.3.1.3", (string)errors[1].Attribute("constraint"));
            Assert.Contains("\"y\"", errors[1].Value);

            // Several documents: the report is written before the run ends with 2, one part per document.
            Assert.Equal(2, Licensed.Run(dir, "-xsd:s.xsd", "-report:all.xml", "good.xml", "bad.xml").code);
            // The combined report has a separate validation-report for each document, and each of
            // them names s.xsd as its schema.
            var reports = XDocument.Load(Path.Combine(dir, "all.xml")).Root.Elements(v + "validation-report").ToList();
            Assert.Equal(2, reports.Count);
            Assert.All(reports, r => Assert.Equal("s.xsd", (string)r.Descendants(v + "schema").Single().Attribute("file")));
        }

        [Fact]
        public void XsiHintsLoadTheirSchemaUnlessOff()
        {
            // n.xsd has no target namespace, while t.xsd targets urn:t. Because t.xml holds x,
            // loading t.xsd through its schemaLocation hint leads to an integer error.
            string dir = Licensed.Folder(
                "n.xsd", Xs + "><xs:element name='r' type='xs:int'/></xs:schema>",
                "t.xsd", Xs + " targetNamespace='urn:t'><xs:element name='r' type='xs:int'/></xs:schema>",
                "n.xml", "<r " + Xsi + " xsi:noNamespaceSchemaLocation='n.xsd'>1</r>",
                "t.xml", "<r xmlns='urn:t' " + Xsi + " xsi:schemaLocation='urn:t t.xsd'>x</r>");
            Assert.Equal(0, Licensed.Run(dir, "-xsiloc:on", "n.xml").code);
            var (code, log) = Licensed.Run(dir, "-xsiloc:on", "t.xml");
            Assert.Equal(1, code);
            Assert.Contains("integer", log);
            (code, log) = Licensed.Run(dir, "-xsiloc:off", "n.xml");
            // With -xsiloc:off the hint is ignored and no -xsd is given, so r has no declaration.
            Assert.Equal(1, code);
            Assert.Contains("no element declaration", log);

            // A hint that is not a URI is not loaded and leaves the document valid.
            File.WriteAllText(Path.Combine(dir, "bad.xml"), "<r " + Xsi + " xsi:noNamespaceSchemaLocation='http://[x' xsi:schemaLocation='urn:t http://[x'>1</r>");
            (code, log) = Licensed.Run(dir, "-xsiloc:on", "-xsd:n.xsd", "bad.xml");
            // Both malformed hints are logged as invalid URIs, but n.xsd from -xsd still validates
            // the content 1.
            Assert.Equal(0, code);
            Assert.Contains("invalid URI", log);
        }

        [Fact]
        public void DtdValidationAndUnparsedEntities()
        {
            // The internal subset declares the notation gif and the unparsed entity pic. In
            // nopic.xml, e names an undeclared entity, so only that document fails with code 1.
            const string entities = "<!DOCTYPE r [<!NOTATION gif SYSTEM 'image/gif'><!ENTITY pic SYSTEM 'pic.gif' NDATA gif>]>";
            string dir = Licensed.Folder("s.xsd", Schema,
                "two.xml", "<!DOCTYPE r [<!ELEMENT r (a)><!ELEMENT a (#PCDATA)>]><r><a>1</a><a>2</a></r>",
                "pic.xml", entities + "<r e='pic'><a>1</a></r>",
                "nopic.xml", entities + "<r e='nopic'><a>1</a></r>");
            // two.xml's DTD allows only one a, yet the document has two, while s.xsd accepts both.
            // So -dtd:on fails with 2, recover only warns, and off skips the DTD check.
            var (code, log) = Licensed.Run(dir, "-dtd:on", "-xsd:s.xsd", "two.xml");
            Assert.Equal(2, code);
            Assert.Contains("not valid against its DTD", log);
            (code, log) = Licensed.Run(dir, "-dtd:recover", "-xsd:s.xsd", "two.xml");
            Assert.Equal(0, code);
            Assert.Contains("Warning on line 1", log);
            Assert.Equal(0, Licensed.Run(dir, "-dtd:off", "-xsd:s.xsd", "two.xml").code);

            Assert.Equal(0, Licensed.Run(dir, "-xsd:s.xsd", "pic.xml").code);
            Assert.Equal(1, Licensed.Run(dir, "-xsd:s.xsd", "nopic.xml").code);
        }
    }
}
