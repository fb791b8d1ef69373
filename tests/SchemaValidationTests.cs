using Xunit;

namespace Tests
{
    /// <summary>Schemas compiled and documents validated through Validate.doValidate, behind the licence check.</summary>
    public class SchemaValidationTests
    {
        private const string Order =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:o='urn:order' targetNamespace='urn:order' elementFormDefault='qualified'>" +
            "<xs:element name='order'><xs:complexType><xs:sequence>" +
            "<xs:element name='item' maxOccurs='unbounded'><xs:complexType><xs:sequence><xs:element name='qty' type='o:Qty'/></xs:sequence>" +
            "<xs:attribute name='sku' type='xs:string' use='required'/></xs:complexType></xs:element>" +
            "</xs:sequence></xs:complexType></xs:element>" +
            "<xs:simpleType name='Qty'><xs:restriction base='xs:int'><xs:maxExclusive value='100'/></xs:restriction></xs:simpleType>" +
            "</xs:schema>";

        [Fact]
        public void NamespacedComplexTypeWithAttributesAndFacetValidates()
        {
            string dir = Licensed.Folder("o.xsd", Order,
                "valid.xml", "<order xmlns='urn:order'><item sku='a'><qty>5</qty></item><item sku='b'><qty>99</qty></item></order>",
                "invalid.xml", "<order xmlns='urn:order'><item sku='a'><qty>100</qty></item><item><qty>1</qty></item></order>");
            Assert.Equal(0, Licensed.Run(dir, "-xsd:o.xsd", "valid.xml").code);
            var (code, log) = Licensed.Run(dir, "-xsd:o.xsd", "invalid.xml");
            Assert.Equal(1, code);
            Assert.Contains("maxExclusive", log);
            Assert.Contains("sku", log);
        }

        [Fact]
        public void ExportedSchemaValidatesAsTheSource()
        {
            string dir = Licensed.Folder("o.xsd", Order,
                "valid.xml", "<order xmlns='urn:order'><item sku='a'><qty>5</qty></item></order>",
                "invalid.xml", "<order xmlns='urn:order'><item sku='a'><qty>100</qty></item><item><x/></item></order>");
            Assert.Equal(0, Licensed.Run(dir, "-xsd:o.xsd", "-export:o.scm", "valid.xml").code);
            foreach (string schema in new[] { "-scmin:o.scm", "-xsd:o.scm" })
            {
                Assert.Equal(0, Licensed.Run(dir, schema, "valid.xml").code);
                var (code, log) = Licensed.Run(dir, schema, "invalid.xml");
                Assert.Equal(1, code);
                Assert.Contains("maxExclusive", log);
                Assert.Contains("sku", log);
                Assert.Contains("Expected <Q{urn:order}qty>", log);
            }
        }

        [Fact]
        public void ExportedQNameEnumerationKeepsItsNamespace()
        {
            string dir = Licensed.Folder("q.xsd",
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:p='urn:p'><xs:element name='r'><xs:simpleType>" +
                "<xs:restriction base='xs:QName'><xs:enumeration value='p:a'/></xs:restriction></xs:simpleType></xs:element></xs:schema>",
                "valid.xml", "<r xmlns:q='urn:p'>q:a</r>", "invalid.xml", "<r xmlns:q='urn:p'>q:b</r>");
            Assert.Equal(0, Licensed.Run(dir, "-xsd:q.xsd", "-export:q.scm", "valid.xml").code);
            Assert.Equal(0, Licensed.Run(dir, "-scmin:q.scm", "valid.xml").code);
            Assert.Equal(1, Licensed.Run(dir, "-scmin:q.scm", "invalid.xml").code);
        }

        [Fact]
        public void ExportEndsTheDocumentItStarts()
        {
            var config = Licensed.Configuration();
            var destination = new DocumentEndRecorder(config.makePipelineConfiguration());
            config.exportComponents(destination);
            Assert.True(destination.ended);
        }

        private sealed class DocumentEndRecorder : Saxon.Hej.@event.Sink
        {
            public bool ended;
            public DocumentEndRecorder(Saxon.Hej.@event.PipelineConfiguration pipe) : base(pipe) { }
            public override void endDocument() => ended = true;
        }

        [Fact]
        public void SubstitutionGroupListLengthAndLaxWildcard()
        {
            string dir = Licensed.Folder("s.xsd",
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" +
                "<xs:element name='head' type='xs:string' abstract='true'/><xs:element name='member' substitutionGroup='head'/>" +
                "<xs:element name='g' type='xs:int'/><xs:simpleType name='L'><xs:list itemType='xs:int'/></xs:simpleType>" +
                "<xs:element name='r'><xs:complexType><xs:sequence><xs:element ref='head'/>" +
                "<xs:element name='l'><xs:simpleType><xs:restriction base='L'><xs:maxLength value='3'/></xs:restriction></xs:simpleType></xs:element>" +
                "<xs:any processContents='lax' maxOccurs='unbounded'/></xs:sequence></xs:complexType></xs:element></xs:schema>",
                "valid.xml", "<r><member>x</member><l> 1 2  3 </l><u><x/></u><g>1</g></r>",
                "invalid.xml", "<r><head>x</head><l>1 2 3 4</l><g>x</g></r>");
            Assert.Equal(0, Licensed.Run(dir, "-xsd:s.xsd", "valid.xml").code);
            var (code, log) = Licensed.Run(dir, "-xsd:s.xsd", "invalid.xml");
            Assert.Equal(1, code);
            Assert.Contains("abstract", log);
            Assert.Contains("maxLength", log);
            Assert.Contains("\"x\"", log);
        }

        private const string R = "<xs:element name='r'><xs:complexType>";

        [Theory]
        // A local attribute's anonymous type inside a local element's anonymous type
        [InlineData("<xs:element name='o'><xs:complexType><xs:sequence><xs:element name='i' maxOccurs='2'><xs:complexType><xs:attribute name='s'>" +
            "<xs:simpleType><xs:restriction base='xs:string'><xs:pattern value='\\d-[A-Z]'/></xs:restriction></xs:simpleType></xs:attribute>" +
            "</xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element>", "<o><i s='8-A'/><i s='9-b'/></o>", "1.1", 1, "9-b")]
        // An undeclared child where another is expected
        [InlineData(R + "<xs:sequence><xs:element name='a' maxOccurs='unbounded'/></xs:sequence></xs:complexType></xs:element>",
            "<r><a/><x><a/></x><a/></r>", "1.1", 1, "cvc-complex-type.2.4")]
        // Unique particle attribution: two element particles, two wildcards, a wildcard before an element (XSD 1.0 only)
        [InlineData(R + "<xs:choice><xs:sequence><xs:element name='a'/><xs:element name='b'/></xs:sequence>" +
            "<xs:sequence><xs:element name='a'/><xs:element name='c'/></xs:sequence></xs:choice></xs:complexType></xs:element>", "<r><a/><b/></r>", "1.1", 2, "cos-nonambig")]
        [InlineData(R + "<xs:sequence><xs:any minOccurs='0'/><xs:any/></xs:sequence></xs:complexType></xs:element>", "<r><a/></r>", "1.1", 2, "cos-nonambig")]
        [InlineData(R + "<xs:sequence><xs:any minOccurs='0'/><xs:element name='a'/></xs:sequence></xs:complexType></xs:element>", "<r><a/></r>", "1.0", 2, "cos-nonambig")]
        [InlineData(R + "<xs:sequence><xs:any minOccurs='0'/><xs:element name='a'/></xs:sequence></xs:complexType></xs:element>", "<r><a/></r>", "1.1", 0, "")]
        // A list whose item type is a union containing a list
        [InlineData("<xs:simpleType name='L'><xs:list itemType='xs:int'/></xs:simpleType><xs:simpleType name='U'><xs:union memberTypes='L xs:date'/></xs:simpleType>" +
            "<xs:element name='r'><xs:simpleType><xs:list itemType='U'/></xs:simpleType></xs:element>", "<r>1</r>", "1.1", 2, "union containing")]
        // Blocked xsi:type names the base type
        [InlineData("<xs:complexType name='Base' block='extension'/><xs:complexType name='Ext'><xs:complexContent><xs:extension base='Base'/></xs:complexContent></xs:complexType>" +
            "<xs:element name='r' type='Base'/>", "<r xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:type='Ext'/>", "1.1", 1, "by the base type Base")]
        // A restriction of xs:all by an unbounded choice; the union of two empty attribute wildcards allows nothing
        [InlineData("<xs:complexType name='B'><xs:all><xs:element name='a' minOccurs='0'/><xs:element name='b' minOccurs='0'/></xs:all></xs:complexType>" +
            "<xs:complexType name='D'><xs:complexContent><xs:restriction base='B'><xs:choice maxOccurs='unbounded'><xs:element name='a' minOccurs='0'/>" +
            "<xs:element name='b' minOccurs='0'/></xs:choice></xs:restriction></xs:complexContent></xs:complexType><xs:element name='r' type='D'/>",
            "<r><a/><a/></r>", "1.0", 2, "greater maxOccurs (unbounded)")]
        [InlineData("<xs:complexType name='B'><xs:anyAttribute namespace='' processContents='skip'/></xs:complexType><xs:complexType name='D'><xs:complexContent>" +
            "<xs:extension base='B'><xs:anyAttribute namespace='' processContents='skip'/></xs:extension></xs:complexContent></xs:complexType><xs:element name='r' type='D'/>",
            "<r y='1'/>", "1.1", 1, "@y is not allowed")]
        // A fixed value on an attribute with no type (xs:anySimpleType) accepts that value
        [InlineData(R + "<xs:attribute name='a' fixed='x'/></xs:complexType></xs:element>", "<r a='x'/>", "1.1", 0, "")]
        public void ContentModelsAndLocalTypes(string declarations, string doc, string version, int code, string text)
        {
            string dir = Licensed.Folder("s.xsd", "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" + declarations + "</xs:schema>", "d.xml", doc);
            var (actual, log) = Licensed.Run(dir, "-xsdversion:" + version, "-xsd:s.xsd", "d.xml");
            Assert.Equal(code, actual);
            Assert.Contains(text, log);
            Assert.DoesNotContain("xception", log);
            Assert.DoesNotContain("of of", log);
        }
    }
}
