/*
 * Runs schema validation of small documents through Licensed.Folder and Licensed.Run. Each case
 * writes a schema declaring element r, plus one document whose value should pass and one whose
 * value should fail, and checks the exit codes.
 */
using Xunit;

namespace Tests
{
    /// <summary>Built-in date, time, duration and list types, their facets and enumerations, validated
    /// through Validate.doValidate behind the licence check.</summary>
    public class BuiltInTypeTests
    {
        private const string Xs = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>";

        /// <summary>Validates a document with a valid and one with an invalid value of element r against the schema,
        /// under the given XSD version.</summary>
        private static void Check(string schema, string valid, string invalid, string version = "1.1")
        {
            // Writes the three files into one folder, so the relative -xsd:s.xsd path resolves for
            // both runs.
            string dir = Licensed.Folder("s.xsd", Xs + schema + "</xs:schema>", "v.xml", "<r>" + valid + "</r>", "i.xml", "<r>" + invalid + "</r>");
            // Exit code 0 means the document is valid; 1 means it was rejected as invalid.
            Assert.Equal(0, Licensed.Run(dir, "-xsdversion:" + version, "-xsd:s.xsd", "v.xml").code);
            Assert.Equal(1, Licensed.Run(dir, "-xsdversion:" + version, "-xsd:s.xsd", "i.xml").code);
        }

        /// <summary>
        /// Each row gives a valid and an invalid lexical form, for example a timezone past ±14:00,
        /// month 13, 31 April, or a duration without T before its hours. The last rows pass version
        /// 1.0, where +INF, year 0000 and similar forms are rejected.
        /// </summary>
        [Theory]
        [InlineData("time", "13:20:30.25+01:00", "12:00:00+15:00")]
        [InlineData("gYear", "2024-05:00", "24")]
        [InlineData("gYearMonth", "2024-02", "2024-13")]
        [InlineData("gMonth", "--12Z", "--13")]
        [InlineData("gMonthDay", "--02-29", "--04-31")]
        [InlineData("gDay", "---31", "---32")]
        [InlineData("duration", "-P1Y2M3DT4H5M6.5S", "P1Y2M3D4H")]
        [InlineData("dayTimeDuration", "P3DT4H", "P1Y")]
        [InlineData("yearMonthDuration", "P1Y2M", "P1D")]
        [InlineData("NMTOKENS", "a _x:y", " ")]
        [InlineData("anyURI", "http://e.org/a?b=c#d", "http://a/b#c#d")]
        [InlineData("NCName", "d-e", "")]
        [InlineData("float", "+INF", "+-INF")]
        [InlineData("double", "-INF", "+INF", "1.0")]
        [InlineData("base64Binary", "QQ==", "QR==")]
        [InlineData("dateTime", "-0001-12-31T24:00:00.00000000Z", "2000-01-01T12:00:00+15:00")]
        [InlineData("date", "0000-01-01", "1999-10-20-14:01")]
        [InlineData("gYear", "0001", "0000", "1.0")]
        public void LexicalFormsAreChecked(string type, string valid, string invalid, string version = "1.1")
        {
            // Declares r with the built-in type itself, so only the type's own lexical and value
            // rules apply.
            Check("<xs:element name='r' type='xs:" + type + "'/>", valid, invalid, version);
        }

        /// <summary>
        /// Facets compare values, not strings. 10:00:00+01:00 equals 09:00:00Z. A time with no
        /// timezone cannot be ordered against 09:00:00Z, and P30D cannot be ordered against P1M, so
        /// both fail. PT120M equals PT2H, so maxExclusive rejects it. PT24H matches the enumerated
        /// P1D, and +05 matches 5.
        /// </summary>
        [Theory]
        [InlineData("date", "<xs:minInclusive value='2000-01-01'/><xs:maxInclusive value='2000-12-31'/>", "2000-12-31", "2001-01-01")]
        [InlineData("time", "<xs:minInclusive value='09:00:00Z'/>", "10:00:00+01:00", "09:59:59+01:00")]
        [InlineData("time", "<xs:minInclusive value='09:00:00Z'/>", "23:00:00Z", "12:00:00")]
        [InlineData("dayTimeDuration", "<xs:maxExclusive value='PT2H'/>", "PT1H59M", "PT120M")]
        [InlineData("duration", "<xs:maxInclusive value='P1M'/>", "P27D", "P30D")]
        [InlineData("duration", "<xs:minExclusive value='P1Y'/>", "P13M", "P12M")]
        [InlineData("gYear", "<xs:maxExclusive value='2000'/>", "1999", "2000")]
        [InlineData("int", "<xs:enumeration value='5'/>", "+05", "7")]
        [InlineData("NMTOKEN", "<xs:enumeration value='a-b'/>", " a-b ", "a")]
        [InlineData("duration", "<xs:enumeration value='P1D'/>", "PT24H", "P1M")]
        [InlineData("string", "<xs:pattern value='[\\i-[:]][\\c-[:]]*'/>", "ab-c", "a:b")]
        [InlineData("string", "<xs:pattern value='[\\S][\\I][\\C]'/>", "x1!", "xy!")]
        [InlineData("date", "<xs:enumeration value='2000-01-01Z'/>", "2000-01-01Z", "2000-01-01")]
        [InlineData("yearMonthDuration", "<xs:maxInclusive value='P1Y'/>", "P0M", "P2Y")]
        [InlineData("duration", "<xs:minInclusive value='-P1M'/>", "-P20D", "-P1700Y")]
        [InlineData("gYear", "<xs:minInclusive value='0001+14:00'/>", "2000", "-0001")]
        public void FacetsCompareValuesOfTheBaseType(string type, string facets, string valid, string invalid)
        {
            // Wraps the facets in an anonymous restriction of the named base type, applied to
            // element r.
            Check("<xs:element name='r'><xs:simpleType><xs:restriction base='xs:" + type + "'>" + facets +
                  "</xs:restriction></xs:simpleType></xs:element>", valid, invalid);
        }
    }
}
