/*
 * Builds the library of vendor extension functions for a configuration. The constructor stores the
 * configuration and calls init, which first imports the whole base vendor set and then registers
 * each added function by name, arity, implementing class, result type, result cardinality and one
 * chained arg entry per argument. Each implementing class is a nested SystemFunction whose call
 * method gets the dynamic context and an array of already supplied argument sequences, one per
 * declared argument. Private static helpers convert between integer sequences, byte arrays and
 * strings: toByteArray range-checks octets, and decodeString turns bytes into a checked string
 * through normalizeEncodingName and checkBytes.
 */
namespace Saxon.Eej.functions.extfn
{
	using System.Collections.Generic;
	using System.IO;
	using Saxon.Hej.expr;
	using Saxon.Hej.functions;
	using Saxon.Hej.functions.registry;
	using Saxon.Hej.ma.map;
	using Saxon.Hej.om;
	using Saxon.Hej.pattern;
	using Saxon.Hej.trans;
	using Saxon.Hej.type;
	using Saxon.Hej.value;
	using Arrays = Saxon.Ejava.util.Arrays;
	using ProfessionalConfiguration = Saxon.Eej.config.ProfessionalConfiguration;
	using UTF8CharacterSet = Saxon.Hej.serialize.charcode.UTF8CharacterSet;
	using UTF16CharacterSet = Saxon.Hej.serialize.charcode.UTF16CharacterSet;
	using StandardDiagnostics = Saxon.Hej.lib.StandardDiagnostics;
	using StandardLogger = Saxon.Callbacks.StandardLogger;

	/// <summary>
	/// This class defines instrinsic extension functions in the Vendor namespace for Saxon-PE;
	/// <para>
	/// These extension functions are available only with Saxon-PE (Professional Edition) or higher.
	/// </para>
	/// </summary>
	public class VendorFunctionSetPE : BuiltInFunctionSet
	{
		/// <summary>
		/// Field names of the record that analyze-uri returns. Entry i pairs with entry i of
		/// analyzeUriValues, so both lists must keep the same length (21 each) and order. For
		/// example, "port" at position 3 pairs with an optional integer, and "queryParams" at
		/// position 4 pairs with an optional string-to-string map.
		/// </summary>
		private static readonly IList<string> analyzeUriKeys =
			Arrays.asList<string>(new string[] {"isValid", "isAbsolute", "isOpaque", "port", "queryParams", "authority", "rawAuthority", "userInfo", "rawUserInfo", "scheme", "host", "schemeSpecificPart", "rawSchemeSpecificPart", "path", "rawPath", "query", "rawQuery", "fragment", "rawFragment", "asciiString", "error"});

		/// <summary>
		/// Field types aligned by position with analyzeUriKeys: three single booleans, one optional
		/// integer, one optional map, then sixteen optional strings. Adding or reordering a key
		/// without the matching change here shifts every later pairing.
		/// </summary>
		private static readonly IList<SequenceType> analyzeUriValues =
			Arrays.asList<SequenceType>(new SequenceType[] {SequenceType.SINGLE_BOOLEAN, SequenceType.SINGLE_BOOLEAN, SequenceType.SINGLE_BOOLEAN, SequenceType.OPTIONAL_INTEGER, SequenceType.makeSequenceType(new MapType(BuiltInAtomicType.STRING, SequenceType.SINGLE_STRING), StaticProperty.ALLOWS_ZERO_OR_ONE), SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING, SequenceType.OPTIONAL_STRING});

		/// <summary>
		/// Record type built from the two parallel lists and used as the declared result type of
		/// analyze-uri.
		/// </summary>
		private static readonly RecordTest analyzeUriResult = new RecordTest(analyzeUriKeys, analyzeUriValues, new List<string>(), false);

		/// <summary>
		/// Function type taking exactly one item and returning one boolean. It is shared as the
		/// callback argument type of group-starting, index-where, the four items-* functions and
		/// two-argument leading.
		/// </summary>
		private static readonly SpecificFunctionType predicate =
			new SpecificFunctionType(new SequenceType[] {SequenceType.SINGLE_ITEM}, SequenceType.SINGLE_BOOLEAN);

		/// <summary>
		/// Used inside init to get the external object types for functions that pass host objects
		/// such as compiled queries, stylesheets, contexts and the configuration itself.
		/// </summary>
		protected internal ProfessionalConfiguration config;

		public VendorFunctionSetPE(ProfessionalConfiguration config) : base()
		{
			this.config = config;
			// init reads config through getJavaExternalObjectType, so the field must be assigned
			// before this call.
			init();
		}

		/// <summary>
		/// Imports the base vendor set before any register call, then registers the additional
		/// functions. Each register call returns an entry that the chained arg calls describe, one
		/// call per argument index starting at 0.
		/// </summary>
		private void init()
		{
			// Copy everything from HE
			importFunctionSet(VendorFunctionSetHE.getInstance());

			// register additional functions for this configuration

			register("adjust-to-civil-time", 2, typeof(AdjustToCivilTime), BuiltInAtomicType.DATE_TIME, OPT, LATE).arg(0, BuiltInAtomicType.DATE_TIME, OPT, null).arg(1, BuiltInAtomicType.STRING, ONE, null);

			// Result type is the record test built from the two parallel static lists, declared as
			// exactly one value.
			register("analyze-uri", 1, typeof(AnalyzeUri), analyzeUriResult, ONE, 0).arg(0, BuiltInAtomicType.STRING, ONE, null);

			// The single argument accepts any sequence of items, and the result is declared as one
			// item of the parcel type.
			register("array-member", 1, typeof(Saxon.Hej.functions.ParcelFn), Saxon.Hej.ma.Parcel.TYPE, ONE, 0).arg(0, AnyItemType.getInstance(), STAR, null);

			register("base64Binary-to-octets", 1, typeof(Base64BinaryToOctets), BuiltInAtomicType.INTEGER, STAR, 0).arg(0, BuiltInAtomicType.BASE64_BINARY, ONE, null);

			register("base64Binary-to-string", 2, typeof(Base64BinaryToString), BuiltInAtomicType.STRING, OPT, 0).arg(0, BuiltInAtomicType.BASE64_BINARY, OPT, null).arg(1, BuiltInAtomicType.STRING, ONE, null);

			register("characters", 1, typeof(CharactersFn), BuiltInAtomicType.STRING, STAR, 0).arg(0, BuiltInAtomicType.STRING, ONE, null);

			// The zero-argument form is served by the generic context-item accessor class, while
			// the one-argument form below uses ColumnNumber on an explicit node.
			register("column-number", 0, typeof(Saxon.Hej.functions.ContextItemAccessorFunction), BuiltInAtomicType.INTEGER, ONE, 516);

			register("column-number", 1, typeof(ColumnNumber), BuiltInAtomicType.INTEGER, OPT, 0).arg(0, AnyNodeTest.getInstance(), OPT, EMPTY);

			// Returns a wrapped compiled query object. The query functions registered further down
			// take this same external type as their first argument.
			register("compile-query", 1, typeof(CompileQuery), config.getJavaExternalObjectType(typeof(Saxon.Hej.query.XQueryExpression)), ONE, 0).arg(0, BuiltInAtomicType.STRING, ONE, null);

			// Takes a document node and returns a wrapped compiled stylesheet. The transform
			// functions below accept this same type as their first argument.
			register("compile-stylesheet", 1, typeof(CompileStylesheet), config.getJavaExternalObjectType(typeof(Saxon.Hej.PreparedStylesheet)), ONE, 0).arg(0, NodeKindTest.DOCUMENT, ONE, null);

			register("configuration", 0, typeof(ConfigurationFn), config.getJavaExternalObjectType(typeof(Saxon.Hej.Configuration)), ONE, LATE);

			register("context", 0, typeof(ContextFn), config.getJavaExternalObjectType(typeof(Saxon.Hej.expr.XPathContext)), ONE, 516);

			register("controller", 0, typeof(ControllerFn), config.getJavaExternalObjectType(typeof(Saxon.Hej.Controller)), ONE, LATE);

			register("current-mode-name", 0, typeof(CurrentModeName), BuiltInAtomicType.QNAME, OPT, 516);

			// Four-argument form with two sequences to compare, an optional string and a required
			// string.
			register("deep-equal", 4, typeof(SaxonDeepEqual), BuiltInAtomicType.BOOLEAN, ONE, 0).arg(0, AnyItemType.getInstance(), STAR, null).arg(1, AnyItemType.getInstance(), STAR, null).arg(2, BuiltInAtomicType.STRING, OPT, null).arg(3, BuiltInAtomicType.STRING, ONE, null);

			// Both decimal operands are optional, and the third argument is a required integer.
			register("decimal-divide", 3, typeof(DecimalDivide), BuiltInAtomicType.DECIMAL, OPT, 0).arg(0, BuiltInAtomicType.DECIMAL, OPT, EMPTY).arg(1, BuiltInAtomicType.DECIMAL, OPT, EMPTY).arg(2, BuiltInAtomicType.INTEGER, ONE, null);

			register("discard-document", 1, typeof(DiscardDocument), NodeKindTest.DOCUMENT, OPT, 0).arg(0, NodeKindTest.DOCUMENT, OPT, null);

			register("EQName", 1, typeof(EQName), BuiltInAtomicType.QNAME, OPT, 0).arg(0, BuiltInAtomicType.STRING, OPT, EMPTY);

			register("escape-NCName", 1, typeof(EscapeNCName), BuiltInAtomicType.NCNAME, ONE, 0).arg(0, BuiltInAtomicType.STRING, ONE, EMPTY);

			// Ten-argument form: a prepared expression as made by the expression function,
			// followed by nine arguments of any type.
			register("eval", 10, typeof(Eval), AnyItemType.getInstance(), STAR, 4).arg(0, config.getJavaExternalObjectType(typeof(Evaluate.PreparedExpression)), ONE, null).arg(1, AnyItemType.getInstance(), STAR, null).arg(2, AnyItemType.getInstance(), STAR, null).arg(3, AnyItemType.getInstance(), STAR, null).arg(4, AnyItemType.getInstance(), STAR, null).arg(5, AnyItemType.getInstance(), STAR, null).arg(6, AnyItemType.getInstance(), STAR, null).arg(7, AnyItemType.getInstance(), STAR, null).arg(8, AnyItemType.getInstance(), STAR, null).arg(9, AnyItemType.getInstance(), STAR, null);

			// Asks the base class for reduced-arity variants of the ten-argument eval entry,
			// passing 1 and 9 as the bounds.
			registerReducedArityVariants("eval#10", 1, 9);

			register("evaluate", 10, typeof(Evaluate), AnyItemType.getInstance(), STAR, 4).arg(0, BuiltInAtomicType.STRING, ONE, null).arg(1, AnyItemType.getInstance(), STAR, null).arg(2, AnyItemType.getInstance(), STAR, null).arg(3, AnyItemType.getInstance(), STAR, null).arg(4, AnyItemType.getInstance(), STAR, null).arg(5, AnyItemType.getInstance(), STAR, null).arg(6, AnyItemType.getInstance(), STAR, null).arg(7, AnyItemType.getInstance(), STAR, null).arg(8, AnyItemType.getInstance(), STAR, null).arg(9, AnyItemType.getInstance(), STAR, null);

			// Same reduced-arity step for evaluate, whose first argument is the expression text
			// instead of a prepared expression.
			registerReducedArityVariants("evaluate#10", 1, 9);

			register("expression", 1, typeof(ExpressionFn), config.getJavaExternalObjectType(typeof(Evaluate.PreparedExpression)), ONE, 0).arg(0, BuiltInAtomicType.STRING, ONE, null);

			// Two-argument form adds an element node after the expression string. Both arities
			// share ExpressionFn and return the prepared expression type that eval accepts.
			register("expression", 2, typeof(ExpressionFn), config.getJavaExternalObjectType(typeof(Evaluate.PreparedExpression)), ONE, 0).arg(0, BuiltInAtomicType.STRING, ONE, null).arg(1, NodeKindTest.ELEMENT, ONE, null);

			register("function-annotations", 1, typeof(FunctionAnnotations), FunctionAnnotations.RETURN_TYPE, STAR, 0).arg(0, AnyFunctionType.getInstance(), ONE, null);

			register("get-context", 0, typeof(GetContext), config.getJavaExternalObjectType(typeof(Saxon.Hej.expr.XPathContext)), ONE, 516);

			register("get-pseudo-attribute", 1, typeof(GetPseudoAttribute), BuiltInAtomicType.STRING, OPT, 516).arg(0, BuiltInAtomicType.STRING, OPT, EMPTY);

			register("group-starting", 2, typeof(GroupStarting), Saxon.Hej.ma.arrays.ArrayItemType.ANY_ARRAY_TYPE, STAR, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY).arg(1, predicate, ONE, EMPTY);

			register("has-same-nodes", 2, typeof(HasSameNodes), BuiltInAtomicType.BOOLEAN, ONE, 0).arg(0, AnyNodeTest.getInstance(), STAR, null).arg(1, AnyNodeTest.getInstance(), STAR, null);

			register("hexBinary-to-octets", 1, typeof(HexBinaryToOctets), BuiltInAtomicType.INTEGER, STAR, 0).arg(0, BuiltInAtomicType.HEX_BINARY, ONE, null);

			register("hexBinary-to-string", 2, typeof(HexBinaryToString), BuiltInAtomicType.STRING, OPT, 0).arg(0, BuiltInAtomicType.HEX_BINARY, OPT, null).arg(1, BuiltInAtomicType.STRING, ONE, null);

			register("highest", 1, typeof(HighestOrLowest), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY);

			// Key function type, one item in and an optional atomic value out, shared by the
			// two-argument forms of highest and lowest.
			SpecificFunctionType funcItemTypeKey = new SpecificFunctionType(new SequenceType[] {SequenceType.SINGLE_ITEM}, SequenceType.OPTIONAL_ATOMIC);

			register("highest", 2, typeof(HighestOrLowest), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY).arg(1, funcItemTypeKey, ONE, null);

			// Takes a sequence and one further item, and returns a function item.
			register("index", 2, typeof(Index), AnyFunctionType.getInstance(), ONE, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY).arg(1, AnyItemType.getInstance(), ONE, EMPTY);

			register("index-where", 2, typeof(IndexWhere), BuiltInAtomicType.INTEGER, STAR, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY).arg(1, predicate, ONE, EMPTY);

			register("in-scope-namespaces", 1, typeof(InScopeNamespacesFn), AnyFunctionType.getInstance(), ONE, 0).arg(0, NodeKindTest.ELEMENT, ONE | INS, null);

			register("in-summer-time", 2, typeof(InSummerTime), BuiltInAtomicType.BOOLEAN, OPT, LATE).arg(0, BuiltInAtomicType.DATE_TIME, ONE, null).arg(1, BuiltInAtomicType.STRING, ONE, null);

			register("is-defaulted", 1, typeof(IsDefaulted), BuiltInAtomicType.BOOLEAN, ONE, 0).arg(0, AnyNodeTest.getInstance(), ONE, null);

			register("is-NaN", 1, typeof(IsNaN), BuiltInAtomicType.BOOLEAN, ONE, 0).arg(0, BuiltInAtomicType.ANY_ATOMIC, ONE, null);

			// The four items-* functions share the same signature, an item sequence plus the
			// one-item predicate, and differ only in the Starting or Ending nested class that
			// implements them.
			register("items-after", 2, typeof(Starting.ItemsAfter), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR | TRA, EMPTY).arg(1, predicate, ONE, EMPTY);

			register("items-from", 2, typeof(Starting.ItemsFrom), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR | TRA, EMPTY).arg(1, predicate, ONE, EMPTY);

			register("items-before", 2, typeof(Ending.ItemsBefore), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR | TRA, EMPTY).arg(1, predicate, ONE, EMPTY);

			register("items-until", 2, typeof(Ending.ItemsUntil), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR | TRA, EMPTY).arg(1, predicate, ONE, EMPTY);

			register("leading", 1, typeof(Leading), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY);

			register("leading", 2, typeof(Leading), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY).arg(1, predicate, ONE, null);

			register("line-number", 0, typeof(Saxon.Hej.functions.ContextItemAccessorFunction), BuiltInAtomicType.INTEGER, ONE, 516);

			register("line-number", 1, typeof(LineNumber), BuiltInAtomicType.INTEGER, OPT, 0).arg(0, AnyNodeTest.getInstance(), OPT, EMPTY);

			register("lowest", 1, typeof(HighestOrLowest), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY);

			register("lowest", 2, typeof(HighestOrLowest), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR, EMPTY).arg(1, funcItemTypeKey, ONE, null);

			// Unlike the predicate field, this callback receives any sequence rather than a single
			// item. It is used only as map-search's third argument.
			FunctionItemType funcItemTypePredicate = new SpecificFunctionType(new SequenceType[] {SequenceType.ANY_SEQUENCE}, SequenceType.SINGLE_BOOLEAN);

			// The key argument is a single atomic value. The three-argument form below adds the
			// sequence-based predicate.
			register("map-search", 2, typeof(MapSearch), MapType.ANY_MAP_TYPE, STAR, 0).arg(0, AnyItemType.getInstance(), STAR | INS, null).arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE | ABS, null);

			register("map-search", 3, typeof(MapSearch), MapType.ANY_MAP_TYPE, STAR, 0).arg(0, AnyItemType.getInstance(), STAR | INS, null).arg(1, BuiltInAtomicType.ANY_ATOMIC, ONE | ABS, null).arg(2, funcItemTypePredicate, ONE | INS, null);

			register("message-count", 1, typeof(MessageCount), BuiltInAtomicType.INTEGER, ONE, 8704).arg(0, BuiltInAtomicType.QNAME, OPT, null);

			register("namespace-node", 2, typeof(NamespaceNodeFn), NodeKindTest.NAMESPACE, ONE, 8704).arg(0, BuiltInAtomicType.STRING, ONE, null).arg(1, BuiltInAtomicType.STRING, ONE, null);

			// Union of string and QName, so new-attribute and new-element accept a name either as
			// text or as an already resolved QName.
			LocalUnionType c = new LocalUnionType(new AtomicType[] {BuiltInAtomicType.STRING, BuiltInAtomicType.QNAME});

			register("new-attribute", 2, typeof(NewAttribute), NodeKindTest.ATTRIBUTE, ONE, 74240).arg(0, c, ONE, null).arg(1, BuiltInAtomicType.STRING, OPT, null);

			register("new-comment", 1, typeof(NewComment), NodeKindTest.COMMENT, ONE, 74240).arg(0, BuiltInAtomicType.STRING, OPT, null);

			register("new-document", 1, typeof(NewDocument), NodeKindTest.DOCUMENT, ONE, 74240).arg(0, AnyItemType.getInstance(), STAR, null);

			register("new-element", 2, typeof(NewElement), NodeKindTest.ELEMENT, ONE, 74240).arg(0, c, ONE, null).arg(1, AnyItemType.getInstance(), STAR, null);

			register("new-namespace", 2, typeof(NewNamespace), NodeKindTest.NAMESPACE, ONE, 74240).arg(0, BuiltInAtomicType.STRING, ONE, null).arg(1, BuiltInAtomicType.STRING, ONE, null);

			register("new-processing-instruction", 2, typeof(NewProcessingInstruction), NodeKindTest.PROCESSING_INSTRUCTION, ONE, 74240).arg(0, BuiltInAtomicType.STRING, ONE, null).arg(1, BuiltInAtomicType.STRING, STAR, null);

			register("new-text", 1, typeof(NewText), NodeKindTest.TEXT, ONE, 74240).arg(0, BuiltInAtomicType.STRING, OPT, null);

			register("octets-to-base64Binary", 1, typeof(OctetsToBase64Binary), BuiltInAtomicType.BASE64_BINARY, ONE, 0).arg(0, BuiltInAtomicType.INTEGER, STAR, null);

			register("octets-to-hexBinary", 1, typeof(OctetsToHexBinary), BuiltInAtomicType.HEX_BINARY, ONE, 0).arg(0, BuiltInAtomicType.INTEGER, STAR, null);

			register("parse", 1, typeof(Parse), NodeKindTest.DOCUMENT, ONE, 66048).arg(0, BuiltInAtomicType.STRING, OPT, EMPTY);

			// The options map is described by the same option details as the two-argument doc
			// function. parse-html's two-argument form reuses them.
			register("parse", 2, typeof(Parse), NodeKindTest.DOCUMENT, ONE, 66048).arg(0, BuiltInAtomicType.STRING, OPT, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, EMPTY).setOptionDetails(Saxon.Hej.functions.Doc_2.makeOptionsParameter());

			register("parse-html", 1, typeof(Saxon.Impl.Helpers.ParseHtml), NodeKindTest.DOCUMENT, ONE, 66048).arg(0, BuiltInAtomicType.STRING, OPT, EMPTY);

			register("parse-html", 2, typeof(Saxon.Impl.Helpers.ParseHtml), NodeKindTest.DOCUMENT, ONE, 66048).arg(0, BuiltInAtomicType.STRING, OPT, EMPTY).arg(1, MapType.ANY_MAP_TYPE, ONE, EMPTY).setOptionDetails(Saxon.Hej.functions.Doc_2.makeOptionsParameter());

			// Takes the expression string, an optional string and an optional item of any type.
			register("parse-XPath", 3, typeof(ParseXPath), NodeKindTest.DOCUMENT, ONE, LATE).arg(0, BuiltInAtomicType.STRING, ONE, EMPTY).arg(1, BuiltInAtomicType.STRING, OPT, null).arg(2, AnyItemType.getInstance(), OPT, null);

			register("pedigree", 1, typeof(PedigreeFn), AnyFunctionType.getInstance(), OPT, 0).arg(0, AnyFunctionType.getInstance(), ONE, null);

			register("print-stack", 0, typeof(PrintStack), BuiltInAtomicType.STRING, ONE, 516);

			// The one-argument form takes an optional compiled query. The two- and three-argument
			// forms add one item of any type and then a node sequence.
			register("query", 1, typeof(QueryFn), AnyItemType.getInstance(), STAR, 516).arg(0, config.getJavaExternalObjectType(typeof(Saxon.Hej.query.XQueryExpression)), OPT, EMPTY);

			register("query", 2, typeof(QueryFn), AnyItemType.getInstance(), STAR, LATE).arg(0, config.getJavaExternalObjectType(typeof(Saxon.Hej.query.XQueryExpression)), OPT, EMPTY).arg(1, AnyItemType.getInstance(), ONE, null);

			register("query", 3, typeof(QueryFn), AnyItemType.getInstance(), STAR, LATE).arg(0, config.getJavaExternalObjectType(typeof(Saxon.Hej.query.XQueryExpression)), OPT, EMPTY).arg(1, AnyItemType.getInstance(), ONE, null).arg(2, AnyNodeTest.getInstance(), STAR, null);

			register("read-binary-resource", 1, typeof(ReadBinaryResource), BuiltInAtomicType.BASE64_BINARY, ONE, LATE).arg(0, BuiltInAtomicType.STRING, ONE, null);

			// Replacer callback type, one string in and one string out, used as the third argument
			// of both replace-with arities.
			FunctionItemType funcItemTypeReplacer = new SpecificFunctionType(new SequenceType[] {SequenceType.SINGLE_STRING}, SequenceType.SINGLE_STRING);

			// The four-argument form below adds one further string after the replacer.
			register("replace-with", 3, typeof(ReplaceWith), BuiltInAtomicType.STRING, ONE, 0).arg(0, BuiltInAtomicType.STRING, OPT, StringValue.EMPTY_STRING).arg(1, BuiltInAtomicType.STRING, ONE, null).arg(2, funcItemTypeReplacer, ONE, null);

			register("replace-with", 4, typeof(ReplaceWith), BuiltInAtomicType.STRING, ONE, 0).arg(0, BuiltInAtomicType.STRING, OPT, StringValue.EMPTY_STRING).arg(1, BuiltInAtomicType.STRING, ONE, null).arg(2, funcItemTypeReplacer, ONE, null).arg(3, BuiltInAtomicType.STRING, ONE, null);

			// Takes one node and one item of any type, and returns a single string.
			register("serialize", 2, typeof(Serialize), BuiltInAtomicType.STRING, ONE, 0).arg(0, AnyNodeTest.getInstance(), ONE, null).arg(1, AnyItemType.getInstance(), ONE, null);

			// Takes any item sequence and an integer sequence.
			register("slice", 2, typeof(Slice), AnyItemType.getInstance(), STAR, 0).arg(0, AnyItemType.getInstance(), STAR, null).arg(1, BuiltInAtomicType.INTEGER, STAR, null);

			register("string-to-hexBinary", 2, typeof(StringToHexBinaryFn), BuiltInAtomicType.HEX_BINARY, OPT, 0).arg(0, BuiltInAtomicType.STRING, OPT, null).arg(1, BuiltInAtomicType.STRING, ONE, null);

			register("string-to-base64Binary", 2, typeof(StringToBase64BinaryFn), BuiltInAtomicType.BASE64_BINARY, OPT, 0).arg(0, BuiltInAtomicType.STRING, OPT, null).arg(1, BuiltInAtomicType.STRING, ONE, null);

			register("string-to-utf8", 1, typeof(StringToUTF8), BuiltInAtomicType.INTEGER, STAR, 0).arg(0, BuiltInAtomicType.STRING, ONE, null);

			register("system-id", 0, typeof(SystemId), BuiltInAtomicType.STRING, OPT, 516);

			register("system-id", 1, typeof(SystemId), BuiltInAtomicType.STRING, OPT, 0).arg(0, AnyNodeTest.getInstance(), OPT, EMPTY);

			register("timestamp", 0, typeof(TimestampFn), BuiltInAtomicType.DATE_TIME_STAMP, ONE, 8704);

			// Takes a compiled stylesheet as made by compile-stylesheet plus a source node. The
			// three-argument form adds an item sequence.
			register("transform", 2, typeof(TransformFn), NodeKindTest.DOCUMENT, OPT, 0).arg(0, config.getJavaExternalObjectType(typeof(Saxon.Hej.PreparedStylesheet)), ONE, null).arg(1, AnyNodeTest.getInstance(), ONE, null);

			register("transform", 3, typeof(TransformFn), NodeKindTest.DOCUMENT, OPT, 0).arg(0, config.getJavaExternalObjectType(typeof(Saxon.Hej.PreparedStylesheet)), ONE, null).arg(1, AnyNodeTest.getInstance(), ONE, null).arg(2, AnyItemType.getInstance(), STAR, null);

			// Map from QName keys to any sequence, matching the QNameValue keys that
			// TunnelParamsFn builds.
			MapType mapTypeTunnel = new MapType(BuiltInAtomicType.QNAME, SequenceType.ANY_SEQUENCE);
			register("tunnel-params", 0, typeof(TunnelParamsFn), mapTypeTunnel, ONE, LATE);

			register("type-annotation", 1, typeof(TypeAnnotationFn), BuiltInAtomicType.QNAME, OPT, 0).arg(0, AnyItemType.getInstance(), OPT, null);

			register("unescape-NCName", 1, typeof(UnescapeNCName), BuiltInAtomicType.STRING, ONE, 0).arg(0, BuiltInAtomicType.NCNAME, ONE, EMPTY);

			register("unindexed", 1, typeof(Unindexed), AnyItemType.getInstance(), STAR, CTRL).arg(0, AnyItemType.getInstance(), STAR, EmptySequence.getInstance());

			register("valid-character", 1, typeof(ValidCharacter), BuiltInAtomicType.BOOLEAN, ONE, 0).arg(0, BuiltInAtomicType.INTEGER, ONE, null);

			register("with-pedigree", 1, typeof(WithPedigree), AnyFunctionType.getInstance(), ONE, 0).arg(0, AnyFunctionType.getInstance(), ONE, null);

			// The declared result type is the one XQueryFn exposes as its functionType.
			register("xquery", 1, typeof(XQueryFn), XQueryFn.functionType, ONE, 0).arg(0, BuiltInAtomicType.STRING, ONE, null);
		}

		/// <summary>
		/// Namespace URI reported for this set. getConventionalPrefix supplies the prefix paired
		/// with it.
		/// </summary>
		public override string getNamespace()
		{
			return "http://saxon.sf.net/";
		}

		public override string getConventionalPrefix()
		{
			return "saxon";
		}

		/// <summary>
		/// Rewrites only the exact spelling "UTF8" to "utf-8". Any other name, including "utf8" or
		/// "UTF-8", is returned unchanged and passed on as given.
		/// </summary>
		private static string normalizeEncodingName(string encoding)
		{
			switch (encoding)
			{
				case "UTF8":
					encoding = "utf-8";
					break;
			}
			return encoding;
		}

		/// <summary>
		/// Decodes bytes with the named encoding, then rejects the result if it holds a character
		/// the configuration treats as invalid in XML. The char buffer is sized to the byte count,
		/// which is always enough because each byte yields at most one UTF-16 char. For example, 6
		/// bytes of UTF-8 give at most 6 chars. A name .NET does not know throws UnsupportedEncodingException.
		/// </summary>
		private static StringValue decodeString(XPathContext context, byte[] bytes, string encoding)
		{
			// The mapping is idempotent, since "UTF8" becomes "utf-8" and "utf-8" is left alone.
			// Callers that normalize first therefore get the same encoding name.
			encoding = normalizeEncodingName(encoding);
			var reader = new StreamReader(new MemoryStream(bytes), Saxon.Impl.Helpers.StringUtils.EncodingForName(encoding));
			char[] array = new char[bytes.Length];
			// length is the count of chars actually filled, and only that prefix is checked and
			// kept. For example, 6 UTF-8 bytes holding two 3-byte characters fill 2 of the 6
			// slots.
			int length = reader.Read(array, 0, array.Length);
			// The configuration's checker decides which characters count as invalid.
			checkBytes(array, 0, length, context.getConfiguration().getValidCharacterChecker());
			return new StringValue(new string(array, 0, length));
		}

		/// <summary>
		/// Materializes the sequence and casts each item to IntegerValue. Any value outside 0 to
		/// 255 raises SXJX0001, so (72, 256) fails on the second item. An empty sequence yields a
		/// zero-length array.
		/// </summary>
		private static byte[] toByteArray(Sequence arg)
		{
			GroundedValue val = arg.materialize();
			byte[] bytes = new byte[val.getLength()];
			for (int i = 0; i < bytes.Length; i++)
			{
				long b = ((IntegerValue)val.itemAt(i)).longValue();
				if (b < 0 || b > 0xff)
				{
					throw new XPathException("Integers in input sequence must be in range 0-255", "SXJX0001");
				}
				// The range check above guarantees the value fits in a byte. For example, 200 is
				// stored as byte 200 and 255 as 0xFF.
				bytes[i] = (byte)b;
			}

			return bytes;
		}

		/// <summary>
		/// Examines array[start, end) with end exclusive, since callers pass 0 and the filled
		/// length. firstInvalidChar returns -1 when every code point passes the checker. Any other
		/// result is reported in hex under error code XTDE1180.
		/// </summary>
		private static void checkBytes(char[] array, int start, int end, Saxon.Hej.z.IntPredicateProxy checker)
		{
			int badCharIndex = UTF16CharacterSet.firstInvalidChar(Saxon.Hej.str.StringTool.codePoints(new string(array, start, end - start)), checker);
			if (badCharIndex != -1)
			{
				XPathException err = new XPathException("The byte sequence contains a character not allowed by XML (hex " + Saxon.Impl.Helpers.Utils.intToHexString(badCharIndex) + ")");
				err.setErrorCode("XTDE1180");
				throw err;
			}
		}

		// ====================================================================================
		// Function implementations start here

		public class AdjustToCivilTime : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Empty input gives an empty result. A value without a timezone first gets the
			/// implicit timezone. The civil-time offset comes back in seconds, but adjustTimezone
			/// takes minutes, so 3600 seconds becomes 60 minutes.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				DateTimeValue dtv = (DateTimeValue) arguments[0].head();
				if (dtv == null)
				{
					return EmptySequence.getInstance();
				}
				if (!dtv.hasTimezone())
				{
					dtv = dtv.adjustTimezone(context.getImplicitTimezone());
				}
				int offset = Saxon.Hej.expr.number.NamedTimeZone.civilTimeOffsetInSeconds(dtv, arguments[1].head().getStringValue());
				return dtv.adjustTimezone(offset / 60);
			}
		}

		/// <summary>
		/// Turns each byte into an unsignedByte-typed integer from 0 to 255, so byte 0xC3 yields
		/// 195. An empty binary value gives an empty sequence.
		/// </summary>
		public class Base64BinaryToOctets : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				byte[] bytes = ((Base64BinaryValue) arguments[0].head()).getBinaryValue();
				Item[] outs = new Item[bytes.Length];
				for (int i = 0; i < outs.Length; i++)
				{
					outs[i] = Int64Value.makeDerived(0xff & bytes[i], BuiltInAtomicType.UNSIGNED_BYTE);
				}
				return new SequenceExtent.Of<Item>(outs);
			}
		}

		public class Base64BinaryToString : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// An empty first argument gives an empty result before the encoding argument is read.
			/// An IOException raised while decoding is rethrown wrapped in an XPathException.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				try
				{
					Base64BinaryValue item = (Base64BinaryValue) arguments[0].head();
					if (item == null)
					{
						return EmptySequence.getInstance();
					}
					byte[] bytes = item.getBinaryValue();
					string encoding = arguments[1].head().getStringValue();
					return decodeString(context, bytes, normalizeEncodingName(encoding));
				} catch (IOException err)
				{
					throw new XPathException(err);
				}
			}
		}

		public class ColumnNumber : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Reads the column number that the node itself reports.
				return Int64Value.makeIntegerValue(((NodeInfo) arguments[0].head()).getColumnNumber());
			}
		}

		public class ContextFn : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Wraps the live dynamic context of this call as an external object. GetContext
				// below returns the same kind of value.
				return new ObjectValue<XPathContext>(context);
			}
		}

		public class ControllerFn : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Wraps the controller reached through the calling context.
				return new ObjectValue<Saxon.Hej.Controller>(context.getController());
			}
		}

		public class ConfigurationFn : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Wraps the configuration reached through the calling context.
				return new ObjectValue<Saxon.Hej.Configuration>(context.getConfiguration());
			}
		}

		public class CurrentModeName : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Returns empty when there is no current mode, when the mode has no name, or when its
			/// name is the unnamed mode's name. Otherwise it returns the name as a QName.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				Saxon.Hej.expr.Component.M currentMode = context.getCurrentMode();
				if (currentMode == null)
				{
					return EmptySequence.getInstance();
				}
				StructuredQName name = currentMode.getActor().getModeName();
				if (name == null || name.Equals(Saxon.Hej.trans.Mode.UNNAMED_MODE_NAME))
				{
					return EmptySequence.getInstance();
				} else
				{
					return new QNameValue(name, BuiltInAtomicType.QNAME);
				}
			}
		}

		public class DiscardDocument : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Locks on this function instance while the document pool is updated. An empty
			/// argument gives an empty result. When the pool knows the document's URI and the
			/// controller is an XsltController, that URI is first dropped from the controller's
			/// unavailable output destinations. The tree is then discarded from the pool, and the
			/// same node is returned.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				lock (this)
				{
					NodeInfo node = (NodeInfo)arguments[0].head();
					if (node == null)
					{
						return EmptySequence.getInstance();
					}
					Saxon.Hej.Controller controller = context.getController();
					string uri = controller.getDocumentPool().getDocumentURI(node);
					if (uri != null && controller is XsltController)
					{
						((XsltController)controller).removeUnavailableOutputDestination(new DocumentKey(uri));
					}
					controller.getDocumentPool().discard(node.getTreeInfo());
					return node;
				}
			}
		}

		public class GetContext : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Same result as ContextFn: the calling context wrapped as an external object.
				return new ObjectValue<XPathContext>(context);
			}
		}

		// Get a pseudo-attribute from the current processing instruction
		public class GetPseudoAttribute : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Parses the string value of whatever the context item is, without checking its kind.
			/// An unset context item raises an error carrying the context. A pseudo-attribute that
			/// is not found gives an empty result rather than an empty string.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				Item contextItem = context.getContextItem();
				if (contextItem == null)
				{
					XPathException err = new XPathException("The context item for saxon:get-pseudo-attribute() is not set");
					err.setXPathContext(context);
					throw err;
				}
				string content = contextItem.getStringValue();
				string name = arguments[0].head().getStringValue();
				string value = Saxon.Impl.Helpers.ProcInstParser.getPseudoAttribute(content, name);
				return value == null ? (Sequence)EmptySequence.getInstance() : (Sequence)new StringValue(value);
			}
		}

		public class HasSameNodes : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Walks both node sequences in lockstep and compares each pair with Equals. It stops
			/// at the first unequal pair, or when either side runs out, and then returns true only
			/// if both ran out together. So (a,b) with (a,b) gives true, (a) with (a,b) gives
			/// false, and (a,b) with (b,a) gives false, because order matters.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				SequenceIterator s1 = arguments[0].iterate();
				SequenceIterator s2 = arguments[1].iterate();
				if (s1 == null)
				{
					s1 = Saxon.Hej.tree.iter.EmptyIterator.getInstance();
				}

				if (s2 == null)
				{
					s2 = Saxon.Hej.tree.iter.EmptyIterator.getInstance();
				}

				NodeInfo n1;
				NodeInfo n2;
				do
				{
					n1 = (NodeInfo) s1.next();
					n2 = (NodeInfo) s2.next();
					if (n1 == null || n2 == null)
					{
						return BooleanValue.get(n1 == n2);
					}
				} while (n1.Equals(n2));

				return BooleanValue.FALSE;
			}
		}

		public class HexBinaryToOctets : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Same conversion as Base64BinaryToOctets: each byte becomes an unsignedByte from
				// 0 to 255.
				byte[] bytes = ((HexBinaryValue) arguments[0].head()).getBinaryValue();
				Item[] outs = new Item[bytes.Length];
				for (int i = 0; i < outs.Length; i++)
				{
					outs[i] = Int64Value.makeDerived(0xff & bytes[i], BuiltInAtomicType.UNSIGNED_BYTE);
				}
				return new SequenceExtent.Of<Item>(outs);
			}
		}

		public class HexBinaryToString : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Same flow as Base64BinaryToString. An empty binary gives an empty result, and an
			/// IOException is wrapped in an XPathException.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				try
				{
					HexBinaryValue item = (HexBinaryValue) arguments[0].head();
					if (item == null)
					{
						return EmptySequence.getInstance();
					}
					byte[] bytes = item.getBinaryValue();
					string encoding = arguments[1].head().getStringValue();
					return decodeString(context, bytes, normalizeEncodingName(encoding));
				} catch (IOException err)
				{
					throw new XPathException(err);
				}
			}
		}

		public class InSummerTime : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// The date-time is given the implicit timezone when it has none. The result is empty
			/// when the named-zone lookup returns no value, and otherwise the returned boolean.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				DateTimeValue dtv = (DateTimeValue) arguments[0].head();
				if (!dtv.hasTimezone())
				{
					dtv = dtv.adjustTimezone(context.getImplicitTimezone());
				}

				Saxon.Ejava.util.Optional<bool> ret = Saxon.Hej.expr.number.NamedTimeZone.inSummerTime(dtv, arguments[1].head().getStringValue());
				if (ret.isPresent())
				{
					return BooleanValue.get(ret.get());
				} else
				{
					return EmptySequence.getInstance();
				}
			}
		}

		public class IsDefaulted : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Returns true only for an attribute node of the tiny tree model that reports itself
			/// as defaulted. Any other node kind or tree model returns false.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				NodeInfo node = (NodeInfo) arguments[0].head();
				return BooleanValue.get(node is Saxon.Hej.tree.tiny.TinyAttributeImpl && ((Saxon.Hej.tree.tiny.TinyAttributeImpl) node).isDefaultedAttribute());
			}
		}

		public class LineNumber : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Reads the line number that the node itself reports.
				return Int64Value.makeIntegerValue(((NodeInfo) arguments[0].head()).getLineNumber());
			}
		}

		public class NamespaceNodeFn : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// An empty prefix is allowed, and any other prefix must be a valid NCName. The URI
			/// must be non-empty. The result is a parentless namespace node whose name is the
			/// prefix in no namespace and whose string value is the URI.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				string prefix = arguments[0].head().getStringValue();
				Saxon.Hej.str.UnicodeString uri = arguments[1].head().getUnicodeStringValue();
				if (prefix.Length != 0 && !NameChecker.isValidNCName(Saxon.Hej.str.StringTool.codePoints(prefix)))
				{
					throw new XPathException("Namespace prefix " + Err.wrap(prefix) + " is not a valid NCName");
				}
				if (uri.isEmpty())
				{
					throw new XPathException("URI of namespace node must not be empty");
				}
				Saxon.Hej.tree.util.Orphan o = new Saxon.Hej.tree.util.Orphan(context.getConfiguration());
				o.setNodeKind(Saxon.Hej.type.Type.NAMESPACE);
				o.setNodeName(new NoNamespaceName(prefix));
				o.setStringValue(uri);
				return o;
			}
		}

		public class OctetsToBase64Binary : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Range errors from toByteArray propagate unchanged. OctetsToHexBinary below
				// differs only in the binary type it builds.
				byte[] value = toByteArray(arguments[0]);
				return new Base64BinaryValue(value);
			}
		}

		public class OctetsToHexBinary : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				byte[] value = toByteArray(arguments[0]);
				return new HexBinaryValue(value);
			}
		}

		public class PrintStack : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Logs the stack trace into an in-memory buffer through a StandardLogger. The
			/// 1000-byte capacity is only the buffer's starting size. The bytes are then decoded as
			/// UTF-8 and carriage returns are removed, so every line ends with a line feed only.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				MemoryStream bufStream = new MemoryStream(1000);
				StandardLogger logger = new StandardLogger();
				logger.setPrintStream(new Saxon.Ejava.io.PrintStream(bufStream));
				new StandardDiagnostics().logStackTrace(context, logger, 2);
				// Win / UNIX output fix
				return new StringValue(System.Text.Encoding.UTF8.GetString(bufStream.ToArray()).Replace("\r", ""));
			}
		}

		public class StringToBase64BinaryFn : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// An empty string argument gives an empty result. Otherwise the string is encoded with
			/// the encoding named in the second argument, which goes to EncodingForName as given
			/// without passing through normalizeEncodingName.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				try
				{
					StringValue src = (StringValue) arguments[0].head();
					if (src == null)
					{
						return EmptySequence.getInstance();
					}
					return new Base64BinaryValue(Saxon.Impl.Helpers.StringUtils.EncodingForName(((StringValue)arguments[1].head()).getStringValue()).GetBytes(src.getStringValue()));
				} catch (IOException err)
				{
					throw new XPathException(err);
				}
			}
		}

		public class StringToHexBinaryFn : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Same as StringToBase64BinaryFn, except that the encoded bytes become a hexBinary
			/// value.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				try
				{
					StringValue src = (StringValue) arguments[0].head();
					if (src == null)
					{
						return EmptySequence.getInstance();
					}
					return new HexBinaryValue(Saxon.Impl.Helpers.StringUtils.EncodingForName(((StringValue)arguments[1].head()).getStringValue()).GetBytes(src.getStringValue()));
				} catch (IOException err)
				{
					throw new XPathException(err);
				}
			}
		}

		public class StringToUTF8 : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Encodes one UTF-16 char at a time, passing the following char, or NUL at the
				// end, so getUTF8Encoding can see the next char. Up to 4 bytes land in a and the
				// first len are appended, so "A" gives 65 and "é" gives 195, 169. The list
				// capacity is only an initial size.
				string input = arguments[0].head().getStringValue();
				IList<IntegerValue> values = new List<IntegerValue>(input.Length * 2);
				byte[] a = new byte[4];
				for (int i = 0; i < input.Length; i++)
				{
					int len = UTF8CharacterSet.getUTF8Encoding(input[i], i + 1 < input.Length ? input[i + 1] : '\0', a);
					for (int j = 0; j < len; j++)
					{
						values.Add(new Int64Value(0xff & a[j]));
					}
				}
				return SequenceExtent.makeSequenceExtent(values);
			}
		}

		public class SystemId : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// With no argument the context item is used, and it must be a node or XPDY0002 is
			/// raised. With one argument the supplied node is used.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				NodeInfo node;
				if (arguments.Length == 0)
				{
					Item item = context.getContextItem();
					if (!(item is NodeInfo))
					{
						throw new XPathException("Context item for saxon:system-id is not a node", "XPDY0002");
					}
					node = (NodeInfo) item;
				}
				else
				{
					node = (NodeInfo) arguments[0].head();
				}
				return new StringValue(node.getSystemId());
			}
		}

		public class TunnelParamsFn : Saxon.Hej.functions.SystemFunction
		{
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				// Values are materialized before the loop. Name i pairs with value i for every
				// index up to size(), and each pair is added to a fresh map under a QName key.
				Saxon.Hej.expr.instruct.ParameterSet tunnelParams = context.getTunnelParameters();
				tunnelParams.materializeValues();
				StructuredQName[] names = tunnelParams.getParameterNames();
				Saxon.Impl.DataModel.ImmMap map = new Saxon.Impl.DataModel.ImmMap();
				for (int i = 0; i < tunnelParams.size(); i++)
				{
					map.initialPut(new QNameValue(names[i], BuiltInAtomicType.QNAME), tunnelParams.getValue(i).materialize());
				}
				return map;
			}
		}

		public class TypeAnnotationFn : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Empty input gives an empty result. A node gives its schema type name, or empty if it
			/// has none. An atomic value gives its item type name. An external object gives a QName
			/// made from its wrapped .NET type's simple name. Any other item, such as a function,
			/// gives an empty result.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				Item item = arguments[0].head();
				if (item == null)
				{
					return EmptySequence.getInstance();
				}
				else if (item is NodeInfo)
				{
					SchemaType type = ((NodeInfo) item).getSchemaType();
					if (type == null)
					{
						return EmptySequence.getInstance();
					}
					else
					{
						return new QNameValue(type.getStructuredQName(), BuiltInAtomicType.QNAME);
					}
				}
				else if (item is AtomicValue)
				{
					return new QNameValue(((AtomicValue) item).getItemType().getStructuredQName(), BuiltInAtomicType.QNAME);
				}
				else if (item.getGenre() == Genre.EXTERNAL)
				{
					return new QNameValue(JavaExternalObjectType.classNameToQName(((AnyExternalObject) item).getWrappedObject().GetType().Name), BuiltInAtomicType.QNAME);
				}
				else
				{
					return EmptySequence.getInstance();
				}
			}
		}

		public class UnparsedEntities : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Gathers the unparsed entity names of the node's tree, in the enumerator's order,
			/// into a string sequence. A tree with none gives an empty sequence.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				IEnumerator<string> iter;
				iter = ((NodeInfo) arguments[0].head()).getTreeInfo().getUnparsedEntityNames();
				IList<StringValue> list = new List<StringValue>();
				while (iter.MoveNext())
				{
					list.Add(new StringValue(iter.Current));
				}
				return SequenceExtent.makeSequenceExtent(list);
			}
		}

		public class ValidCharacter : Saxon.Hej.functions.SystemFunction
		{
			/// <summary>
			/// Returns true only when the code point is above 0, below 0x10FFFF and accepted by the
			/// configuration's checker. The range test runs first, so 0, negative values and
			/// 0x110000 return false without consulting the checker, and the int cast never sees an
			/// out-of-range value.
			/// </summary>
			public override Sequence call(XPathContext context, Sequence[] arguments)
			{
				long codePoint = ((IntegerValue) arguments[0].head()).longValue();
				return BooleanValue.get(codePoint > 0 && codePoint < 0x10FFFF && context.getConfiguration().getValidCharacterChecker().test((int) codePoint));
			}
		}
	}
}
