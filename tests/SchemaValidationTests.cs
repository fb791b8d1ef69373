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
    }
}
