/*
 * Checks identity constraints by running schema validation through the Licensed helper.
 * Licensed.Folder takes pairs of file names and contents and returns the folder that Run works in,
 * and Run returns an exit code and a log. The tests expect 0 for a valid document, 1 for an
 * invalid one and 2 when the schema itself fails to process.
 */
using Xunit;

namespace Tests
{
    /// <summary>xs:key, xs:keyref and xs:unique through Validate.doValidate, behind the licence check.</summary>
    public class IdentityConstraintTests
    {
        /// <summary>
        /// The constraints go inside r's declaration after its type, so selectors start from r, and
        /// they need the k prefix because elementFormDefault makes the local elements qualified.
        /// </summary>
        private static string Schema(string constraints) =>
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:k='urn:k' targetNamespace='urn:k' elementFormDefault='qualified'>" +
            "<xs:element name='r'><xs:complexType><xs:sequence>" +
            "<xs:element name='item' maxOccurs='unbounded'><xs:complexType><xs:sequence><xs:element name='n' type='xs:string'/></xs:sequence>" +
            "<xs:attribute name='id' type='xs:string'/></xs:complexType></xs:element>" +
            "<xs:element name='ref' minOccurs='0' maxOccurs='unbounded'><xs:complexType><xs:attribute name='to' type='xs:string'/></xs:complexType></xs:element>" +
            "</xs:sequence></xs:complexType>" + constraints + "</xs:element></xs:schema>";

        [Fact]
        public void KeyKeyrefAndUniqueAreChecked()
        {
            string dir = Licensed.Folder("s.xsd", Schema(
                    "<xs:key name='K'><xs:selector xpath='k:item'/><xs:field xpath='@id'/></xs:key>" +
                    "<xs:keyref name='KR' refer='k:K'><xs:selector xpath='k:ref'/><xs:field xpath='@to'/></xs:keyref>" +
                    "<xs:unique name='U'><xs:selector xpath='.//k:item'/><xs:field xpath='k:n'/></xs:unique>"),
                "valid.xml", "<r xmlns='urn:k'><item id='a'><n>x</n></item><item id='b'><n>y</n></item><ref to='b'/></r>",
                "invalid.xml", "<r xmlns='urn:k'><item id='a'><n>x</n></item><item id='a'><n>x</n></item>\n<ref to='z'/></r>");
            // This run must come first, because it exports the compiled schema to s.scm, which the
            // loop then loads with -scmin, so the source schema and the exported one are checked
            // against the same errors.
            Assert.Equal(0, Licensed.Run(dir, "-xsd:s.xsd", "-export:s.scm", "valid.xml").code);
            foreach (string schema in new[] { "-xsd:s.xsd", "-scmin:s.scm" })
            {
                var (code, log) = Licensed.Run(dir, schema, "invalid.xml");
                Assert.Equal(1, code);
                Assert.Contains("for key {K}", log);
                // The missing reference is reported where the reference is, not at the last key
                Assert.Contains("on line 2", log);
                Assert.Contains("keyRef {KR}", log);
                Assert.Contains("unique constraint {U}", log);
            }
        }

        [Fact]
        public void SelectorOutsideThePathLanguageIsASchemaError()
        {
            string dir = Licensed.Folder("s.xsd", Schema("<xs:unique name='U'><xs:selector xpath='k:item[1]'/><xs:field xpath='@id'/></xs:unique>"),
                "valid.xml", "<r xmlns='urn:k'><item id='a'><n>x</n></item></r>");
            var (code, log) = Licensed.Run(dir, "-xsd:s.xsd", "valid.xml");
            Assert.Equal(2, code);
            // The selector path language has no predicates, so the [ is rejected while the schema
            // is processed, before the document is validated.
            Assert.Contains("Unexpected token \"[\"", log);
            Assert.Contains("Schema processing failed", log);
        }
    }
}
