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
    }
}
