using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The EXPath file and binary functions and the vendor functions, bound as the engine binds
    /// them: from the licensed configuration's extension library list, by name and arity.
    /// </summary>
    public class FunctionLibraryTests
    {
        /// <summary>
        /// The underscore keeps the name distinct from System.IO.File.
        /// </summary>
        private const string File_ = "http://expath.org/ns/file", Bin = "http://expath.org/ns/binary", Vendor = "http://saxon.sf.net/";

        private static EnterpriseConfiguration Config()
        {
            // Every call builds a fresh licensed configuration, so settings never carry over
            // between tests.
            EnterpriseConfiguration config = Licensed.Configuration();
            config.setConfigurationProperty(Feature<bool>.ALLOW_EXTERNAL_FUNCTIONS, true);
            return config;
        }

        /// <summary>
        /// Functions are found by namespace, local name and arity. A wrong arity does not match an
        /// overload.
        /// </summary>
        private static Function Lookup(EnterpriseConfiguration config, string ns, string name, int arity) =>
            config.getBuiltInExtensionLibraryList().getFunctionItem(new SymbolicName.F(new StructuredQName("", ns, name), arity), new IndependentContext(config));

        /// <summary>
        /// Arity comes from the number of arguments passed, and each call runs in a new
        /// Controller's context.
        /// </summary>
        private static Sequence Call(EnterpriseConfiguration config, string ns, string name, params Sequence[] args) =>
            Lookup(config, ns, name, args.Length).call(new Controller(config).newXPathContext(), args);

        private static Sequence Call(string ns, string name, params Sequence[] args) => Call(Config(), ns, name, args);

        /// <summary>
        /// Each call creates its own temporary subdirectory, so two paths from one test never share
        /// a directory and never exist beforehand.
        /// </summary>
        private static string Temp(string name) => Path.Combine(Directory.CreateTempSubdirectory("fnlib-").FullName, name);

        private static Sequence Of(params Item[] items) => SequenceExtent.makeSequenceExtent(new List<Item>(items));

        /// <summary>The error code (namespace#local) of the XPathException that the call throws.</summary>
        private static string Code(System.Action call)
        {
            // Fails the test if the call does not throw, or throws anything other than
            // XPathException.
            StructuredQName q = Assert.IsType<XPathException>(Record.Exception(call)).getErrorCodeQName();
            return q == null ? null : q.getURI() + "#" + q.getLocalPart();
        }

        [Fact]
        public void WrittenTextHasTheSizeOfItsUtf8Bytes()
        {
            string path = Temp("t.txt");
            Call(File_, "write-text", new StringValue(path), new StringValue("héllo"));
            // "é" takes two bytes in UTF-8, so the five characters occupy 6 bytes.
            Assert.Equal("6", Call(File_, "size", new StringValue(path)).head().getStringValue());
            Assert.Equal(Encoding.UTF8.GetBytes("héllo"), ((Base64BinaryValue)Call(File_, "read-binary", new StringValue(path)).head()).getBinaryValue());
        }

        [Fact]
        public void ReadTextLinesReturnsWholeLines()
        {
            string path = Temp("l.txt");
            File.WriteAllText(path, "abc\ndef\n");
            // A trailing newline ends the last line and does not add an empty one.
            Assert.Equal(new[] { "abc", "def" }, Call(File_, "read-text-lines", new StringValue(path)).materialize().asIterable().Select(i => i.getStringValue()));
        }

        [Fact]
        public void DecodeStringTakesTheByteOrderMarkAtTheOffset()
        {
            Base64BinaryValue bytes = new Base64BinaryValue(new byte[] { 0, 0, 0xFE, 0xFF, 0, 0x42 });
            // Offset 2 skips the two leading zero bytes. FE FF there is a big-endian byte order
            // mark, so 00 42 reads as one character.
            Assert.Equal("B", Call(Bin, "decode-string", bytes, new StringValue("utf-16"), new Int64Value(2)).head().getStringValue());
        }

        [Theory]
        [InlineData("notation declaration")]
        [InlineData("identity-constraint definition")]
        public void SchemaLooksUpTheSingularKinds(string kind)
        {
            // No such component in the schema: an empty result, not an unknown-kind error.
            Assert.Null(Call(Vendor, "schema", new StringValue(kind), new QNameValue("", "", "none")).head());
        }

        [Fact]
        public void WriteBinaryAtOffsetZeroKeepsTheRestOfTheFile()
        {
            string path = Temp("b.bin");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4 });
            // Offset 0 overwrites only as many bytes as are given. The file is neither truncated
            // nor replaced.
            Call(File_, "write-binary", new StringValue(path), new Base64BinaryValue(new byte[] { 9 }), new Int64Value(0));
            Assert.Equal(new byte[] { 9, 2, 3, 4 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void MovingADirectoryToANewPathTakesItAway()
        {
            // The target lies in a different new directory and does not exist yet.
            string from = Temp("from"), to = Temp("to");
            Directory.CreateDirectory(from);
            File.WriteAllText(Path.Combine(from, "a.txt"), "a");
            Call(File_, "move", new StringValue(from), new StringValue(to));
            Assert.True(File.Exists(Path.Combine(to, "a.txt")));
            Assert.False(Directory.Exists(from));
        }

        [Fact]
        public void CopyingAMissingSourceIsNotFound()
        {
            Assert.Equal(File_ + "#not-found", Code(() => Call(File_, "copy", new StringValue(Temp("none.txt")), new StringValue(Temp("c.txt")))));
        }

        [Fact]
        public void AnUnknownEncodingIsReportedAsSuch()
        {
            StringValue unknown = new StringValue("no-such");
            Assert.Equal(Bin + "#unknown-encoding", Code(() => Call(Bin, "decode-string", new Base64BinaryValue(new byte[] { 65 }), unknown)));
            Assert.Equal(File_ + "#unknown-encoding", Code(() => Call(File_, "write-text", new StringValue(Temp("e.txt")), new StringValue("a"), unknown)));
            // The vendor functions report it as a dynamic error without a code, not a .NET ArgumentException.
            Assert.Null(Code(() => Call(Vendor, "string-to-base64Binary", new StringValue("a"), unknown)));
            Assert.Null(Code(() => Call(Vendor, "hexBinary-to-string", new HexBinaryValue(new byte[] { 65 }), unknown)));
        }

        [Fact]
        public void AnalyzeUriReturnsTheDeclaredRecord()
        {
            EnterpriseConfiguration config = Config();
            // The record type is the function's own declared result type, so the map is checked
            // against the declaration, not a copy of it.
            var record = (RecordTest)((SystemFunction)Lookup(config, Vendor, "analyze-uri", 1)).getDetails().itemType;
            var map = (MapItem)Call(config, Vendor, "analyze-uri", new StringValue("http://u@h:8/a%20b?x=1#f"));
            Assert.True(record.matches(map, config.getTypeHierarchy()));
            string Field(MapItem m, string name) => m.get(new StringValue(name)).head().getStringValue();
            // path is percent-decoded while rawPath keeps %20.
            Assert.Equal(("/a b", "/a%20b", "h", "8"), (Field(map, "path"), Field(map, "rawPath"), Field(map, "host"), Field(map, "port")));
            Assert.Equal("1", Field((MapItem)map.get(new StringValue("queryParams")).head(), "x"));
            // A string that is not a valid URI still yields a conforming record, with isValid
            // false.
            map = (MapItem)Call(config, Vendor, "analyze-uri", new StringValue("a b"));
            Assert.True(record.matches(map, config.getTypeHierarchy()));
            Assert.Equal("false", Field(map, "isValid"));
        }

        [Fact]
        public void HighestAndLowestCompareTheAtomizedItems()
        {
            // Untyped values compare as numbers: 10 is highest, although "9.5" sorts after "10" as
            // a string.
            Sequence items = Of(new UntypedAtomicValue("9"), new UntypedAtomicValue("10"), new UntypedAtomicValue("9.5"));
            Assert.Equal("10", Call(Vendor, "highest", items).head().getStringValue());
            Assert.Equal("9", Call(Vendor, "lowest", items).head().getStringValue());
            // A value that cannot convert to a number fails with FORG0001.
            Assert.EndsWith("#FORG0001", Code(() => Call(Vendor, "highest", Of(new UntypedAtomicValue("x")))));
        }

        [Fact]
        public void ANonNumericIndentSpacesDoesNotStopSerializing()
        {
            EnterpriseConfiguration config = Config();
            config.obtainDefaultSerializationProperties().setProperty("indent", "yes");
            // The non-numeric value must neither throw nor suppress the output.
            config.obtainDefaultSerializationProperties().setProperty("{http://saxon.sf.net/}indent-spaces", "x");
            string path = Temp("w.xml");
            Call(config, File_, "write", new StringValue(path), Call(config, Vendor, "parse", new StringValue("<a><b/></a>")));
            Assert.Contains("<b/>", File.ReadAllText(path));
        }

        [Fact]
        public void TheXQueryMethodWritesTextEndingInABrace()
        {
            EnterpriseConfiguration config = Config();
            // With the xquery method, a brace in element text is written unescaped.
            config.obtainDefaultSerializationProperties().setProperty("method", "Q{http://saxon.sf.net/}xquery");
            string path = Temp("q.xq");
            Call(config, File_, "write", new StringValue(path), Call(config, Vendor, "parse", new StringValue("<a>x{</a>")));
            Assert.EndsWith("{</a>", File.ReadAllText(path));
        }
    }
}
