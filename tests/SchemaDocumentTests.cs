using Xunit;

namespace Tests
{
    /// <summary>Schema documents, and the documents they include, import or redefine, read through Validate.doValidate, behind the licence check.</summary>
    public class SchemaDocumentTests
    {
        private const string Xs = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'";
        private const string Nameless = "<xs:element/></xs:schema>";

        [Theory]
        // A top-level attribute without a name, with a default
        [InlineData("<xs:attribute default='x'/>", null, "<r/>", 2, "The required attribute @name is missing")]
        // A redefined attribute group without a name
        [InlineData("<xs:redefine schemaLocation='o.xsd'><xs:attributeGroup><xs:attribute name='b'/></xs:attributeGroup></xs:redefine>",
            Xs + "><xs:attributeGroup name='g'><xs:attribute name='a'/></xs:attributeGroup></xs:schema>", "<r/>", 2, "@name is missing from the <xs:attributeGroup>")]
        // An included, imported or redefined document with errors
        [InlineData("<xs:include schemaLocation='o.xsd'/>", Xs + ">" + Nameless, "<r/>", 2, "Failed to process included schema document o.xsd")]
        [InlineData("<xs:import namespace='urn:o' schemaLocation='o.xsd'/>", Xs + " targetNamespace='urn:o'>" + Nameless, "<r/>", 2, "Failed to process imported schema document")]
        [InlineData("<xs:redefine schemaLocation='o.xsd'/>", Xs + ">" + Nameless, "<r/>", 2, "Schema processing failed")]
        // minOccurs above 1 without maxOccurs
        [InlineData("<xs:element name='r'><xs:complexType><xs:sequence><xs:element name='a' minOccurs='2'/></xs:sequence></xs:complexType></xs:element>",
            null, "<r><a/><a/></r>", 2, "maxOccurs must not be less than minOccurs")]
        // A versioning attribute that keeps the element, then one that excludes it
        [InlineData("<xs:element name='r' type='xs:int' vc:typeUnavailable='xs:nonesuch' vc:minVersion='2.0'/><xs:element name='r' type='xs:string'/>",
            null, "<r>x</r>", 0, "")]
        // A nilled element whose declaration has a default
        [InlineData("<xs:element name='r' nillable='true' default='d'><xs:complexType mixed='true'/></xs:element>",
            null, "<r xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:nil='true'/>", 0, "")]
        public void SchemaDocumentsAndTheirInstances(string declarations, string other, string doc, int code, string text)
        {
            string dir = Licensed.Folder("s.xsd", Xs + " xmlns:vc='http://www.w3.org/2007/XMLSchema-versioning'>" + declarations + "</xs:schema>",
                "o.xsd", other ?? Xs + "/>", "d.xml", doc);
            var (actual, log) = Licensed.Run(dir, "-xsd:s.xsd", "d.xml");
            Assert.Equal(code, actual);
            Assert.Contains(text, log);
            Assert.DoesNotContain("xception", log);
        }

        [Fact]
        public void EnumerationValuesMeetThePatternAsWritten()
        {
            string dir = Licensed.Folder("s.xsd", Xs + "><xs:element name='r'><xs:simpleType><xs:restriction base='xs:integer'>" +
                "<xs:pattern value='0[0-9]'/><xs:enumeration value='01'/><xs:enumeration value='2'/></xs:restriction></xs:simpleType></xs:element></xs:schema>",
                "d.xml", "<r>01</r>");
            var (code, log) = Licensed.Run(dir, "-xsd:s.xsd", "d.xml");
            Assert.Equal(0, code);
            Assert.Contains("Enumeration value \"2\" is not a valid instance of the type: it contravenes the pattern facet", log);
            Assert.DoesNotContain("\"1\"", log);
        }
    }
}
