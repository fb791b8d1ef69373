/*
 * Builds collators from a collation URI and optional properties through DotNetCollationFactory.
 * The facts then check how strength, case settings and invalid property values affect comparison
 * and keys. The UCA URI carries its options in the query part; the other URI gets them from the
 * properties.
 */
using Saxon.Ejava.util;
using Saxon.Hej.lib;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Impl.Helpers;
using Xunit;

namespace Tests
{
    /// <summary>Collations made from collation URIs: ICU for the UCA family, .NET for the rest.</summary>
    public class CollationTests
    {
        /// <summary>
        /// Reads the arguments as key, value pairs, so an odd count runs off the end of the array.
        /// </summary>
        private static StringCollator Make(string uri, params string[] keysAndValues)
        {
            Properties props = new Properties();
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                props.setProperty(keysAndValues[i], keysAndValues[i + 1]);
            }
            // The first argument is passed as null; only the URI and properties shape the collator
            // here.
            return DotNetCollationFactory.makeCollation(null, uri, props);
        }

        /// <summary>
        /// Wraps a .NET string as the UnicodeString the collator methods take.
        /// </summary>
        private static UnicodeString U(string s) => StringView.of(s);

        [Fact]
        public void UcaStrengthDecidesWhetherCaseAndAccentsCount()
        {
            StringCollator primary = Make("http://www.w3.org/2013/collation/UCA?lang=en;strength=primary");
            StringCollator tertiary = Make("http://www.w3.org/2013/collation/UCA?lang=en;strength=tertiary");
            Assert.True(primary.comparesEqual(U("resume"), U("R\u00c9SUM\u00c9")));
            Assert.False(tertiary.comparesEqual(U("resume"), U("R\u00c9SUM\u00c9")));
            // Under a tertiary UCA collation "apple" sorts before "Banana", although 'B' comes
            // before 'a' in code-point order.
            Assert.True(tertiary.compareStrings(U("apple"), U("Banana")) < 0);
            // Equal keys for strings that compare equal, so keyed lookups agree with comparison.
            Assert.Equal(primary.getCollationKey(U("abc")), primary.getCollationKey(U("ABC")));
        }

        [Fact]
        public void PropertiesBuildADotNetComparer()
        {
            StringCollator primary = Make("http://example.com/c", "lang", "en", "strength", "primary");
            Assert.True(primary.comparesEqual(U("resume"), U("R\u00c9SUM\u00c9")));
            // ignore-case removes case differences even at tertiary strength, but accents still
            // count, as the next assertion shows.
            StringCollator caseBlind = Make("http://example.com/c", "lang", "en", "strength", "tertiary", "ignore-case", "yes");
            Assert.True(caseBlind.comparesEqual(U("abc"), U("ABC")));
            Assert.False(caseBlind.comparesEqual(U("abc"), U("\u00e1bc")));
        }

        [Fact]
        public void BadPropertyValuesAreErrors()
        {
            // An unknown strength name, an ignore-case value that is not yes or no, and a rules
            // property each make the factory throw XPathException.
            Assert.Throws<XPathException>(() => Make("http://example.com/c", "strength", "strong"));
            Assert.Throws<XPathException>(() => Make("http://example.com/c", "ignore-case", "maybe"));
            Assert.Throws<XPathException>(() => Make("http://example.com/c", "rules", "&a<b"));
        }
    }
}
