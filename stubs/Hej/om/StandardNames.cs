// Plain stand-in for the core engine's StandardNames: fixed fingerprints for the names the schema processor needs.
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>
    /// Fingerprints reserved for well-known names (all below 1024); NamePool knows them without allocating.
    /// The numbers 385 (xml:base), 513 (xs:string), 555 (xs:language), 559 (xs:NCName) and 575 (xs:error) are the ones
    /// that src/ writes as literals, and so are the schema elements in the content-model tables of src/ee/schema/sdoc
    /// (576 all to 620 simpleContent); the others are this stand-in's own choice.
    /// </summary>
    public static class StandardNames
    {
        private const string NamespaceXML = Saxon.Hej.lib.NamespaceConstant.XML;
        private const string NamespaceXS = Saxon.Hej.lib.NamespaceConstant.SCHEMA;
        private const string NamespaceXSI = Saxon.Hej.lib.NamespaceConstant.SCHEMA_INSTANCE;
        private const string NamespaceXSLT = Saxon.Hej.lib.NamespaceConstant.XSLT;
        private const string NamespaceSaxon = Saxon.Hej.lib.NamespaceConstant.SAXON;
        private const string NamespaceErr = Saxon.Hej.lib.NamespaceConstant.ERR;

        /// <summary>
        /// Saxon's own table puts the xsi names in its block from 640 up, with xsi:type at 641,
        /// whereas this stub numbers xsi:type, xsi:nil, xsi:schemaLocation and
        /// xsi:noNamespaceSchemaLocation 300 to 303, so a fingerprint kept as a number does not
        /// match between the two.
        /// </summary>
        public const int XSI_NO_NAMESPACE_SCHEMA_LOCATION = 303;
        public const int XSI_SCHEMA_LOCATION = 302;
        public const int XSI_NIL = 301;
        public const int XSI_TYPE = 300;
        public const int SAXON_NON_MATCHING_SUBSTRING = 203;
        public const int SAXON_MATCHING_SUBSTRING = 202;
        public const int SAXON_PREPROCESS = 201;
        public const int SAXON_PARAM = 200;
        public const int XSL_ACCUMULATOR_RULE = 100;
        public const int XSL_FUNCTION = 101;
        public const int XSL_ATTRIBUTE_SET = 102;
        public const int XSL_VARIABLE = 103;
        public const int XSL_MODE = 104;
        public const int XSL_ACCUMULATOR = 105;
        public const int XML_ID = 388;
        public const int XML_SPACE = 386;
        public const int XML_BASE = 385;
        public const int XS_STRING = 513;
        public const int XS_NORMALIZED_STRING = 548;
        public const int XS_TOKEN = 549;
        public const int XS_NMTOKENS = 550;
        public const int XS_IDREFS = 551;
        public const int XS_NON_POSITIVE_INTEGER = 552;
        public const int XS_NEGATIVE_INTEGER = 553;
        public const int XS_LONG = 554;
        public const int XS_INT = 556;
        public const int XS_SHORT = 557;
        public const int XS_BYTE = 558;
        public const int XS_NON_NEGATIVE_INTEGER = 560;
        public const int XS_POSITIVE_INTEGER = 561;
        public const int XS_UNSIGNED_LONG = 562;
        public const int XS_UNSIGNED_INT = 563;
        public const int XS_UNSIGNED_SHORT = 564;
        public const int XS_UNSIGNED_BYTE = 565;
        public const int XS_LANGUAGE = 555;
        public const int XS_NCNAME = 559;
        public const int XS_ERROR = 575;
        public const int XS_BOOLEAN = 514;
        public const int XS_DECIMAL = 515;
        public const int XS_FLOAT = 516;
        public const int XS_DOUBLE = 517;
        public const int XS_DURATION = 518;
        public const int XS_DATE_TIME = 519;
        public const int XS_TIME = 520;
        public const int XS_DATE = 521;
        public const int XS_G_YEAR_MONTH = 522;
        public const int XS_G_YEAR = 523;
        public const int XS_G_MONTH_DAY = 524;
        public const int XS_G_DAY = 525;
        public const int XS_G_MONTH = 526;
        public const int XS_HEX_BINARY = 527;
        public const int XS_BASE64_BINARY = 528;
        public const int XS_ANY_URI = 529;
        public const int XS_QNAME = 530;
        public const int XS_NOTATION = 532;
        public const int XS_INTEGER = 533;
        public const int XS_NAME = 534;
        public const int XS_NMTOKEN = 535;
        public const int XS_ID = 536;
        public const int XS_IDREF = 537;
        public const int XS_ENTITY = 538;
        public const int XS_ENTITIES = 539;
        public const int XS_UNTYPED = 540;
        public const int XS_UNTYPED_ATOMIC = 541;
        public const int XS_ANY_ATOMIC_TYPE = 542;
        public const int XS_YEAR_MONTH_DURATION = 543;
        public const int XS_DAY_TIME_DURATION = 544;
        public const int XS_DATE_TIME_STAMP = 545;
        public const int XS_ANY_TYPE = 546;
        public const int XS_ANY_SIMPLE_TYPE = 547;
        public const int XS_ALL = 576;
        public const int XS_ALTERNATIVE = 602;
        public const int XS_ANNOTATION = 578;
        public const int XS_ANY = 604;
        public const int XS_ANY_ATTRIBUTE = 580;
        public const int XS_APPINFO = 581;
        public const int XS_ASSERT = 582;
        public const int XS_ASSERTION = 608;
        public const int XS_ATTRIBUTE = 584;
        public const int XS_ATTRIBUTE_GROUP = 585;
        public const int XS_CHOICE = 586;
        public const int XS_COMPLEX_CONTENT = 587;
        public const int XS_COMPLEX_TYPE = 613;
        public const int XS_DEFAULT_OPEN_CONTENT = 614;
        public const int XS_DOCUMENTATION = 615;
        public const int XS_ELEMENT = 700;
        public const int XS_ENUMERATION = 617;
        public const int XS_EXPLICIT_TIMEZONE = 618;
        public const int XS_EXTENSION = 593;
        public const int XS_FIELD = 701;
        public const int XS_FRACTION_DIGITS = 621;
        public const int XS_GROUP = 596;
        public const int XS_IMPORT = 623;
        public const int XS_INCLUDE = 624;
        public const int XS_KEY = 599;
        public const int XS_KEYREF = 600;
        public const int XS_LENGTH = 627;
        public const int XS_LIST = 628;
        public const int XS_MAX_EXCLUSIVE = 629;
        public const int XS_MAX_INCLUSIVE = 630;
        public const int XS_MAX_LENGTH = 631;
        public const int XS_MAX_SCALE = 632;
        public const int XS_MIN_EXCLUSIVE = 633;
        public const int XS_MIN_INCLUSIVE = 634;
        public const int XS_MIN_LENGTH = 635;
        public const int XS_MIN_SCALE = 636;
        public const int XSD_NOTATION = 637;
        public const int XS_OPEN_CONTENT = 612;
        public const int XS_OVERRIDE = 639;
        public const int XS_PATTERN = 640;
        public const int XS_REDEFINE = 641;
        public const int XS_RESTRICTION = 616;
        public const int XS_SCHEMA = 643;
        public const int XS_SELECTOR = 644;
        public const int XS_SEQUENCE = 619;
        public const int XS_SIMPLE_CONTENT = 620;
        public const int XS_SIMPLE_TYPE = 647;
        public const int XS_TOTAL_DIGITS = 648;
        public const int XS_UNION = 649;
        public const int XS_UNIQUE = 625;
        public const int XS_WHITESPACE = 651;
        public const int XSD_ALL = XS_ALL;
        public const int XSD_ALTERNATIVE = XS_ALTERNATIVE;
        public const int XSD_ANNOTATION = XS_ANNOTATION;
        public const int XSD_ANY = XS_ANY;
        public const int XSD_ANY_ATTRIBUTE = XS_ANY_ATTRIBUTE;
        public const int XSD_APPINFO = XS_APPINFO;
        public const int XSD_ASSERT = XS_ASSERT;
        public const int XSD_ASSERTION = XS_ASSERTION;
        public const int XSD_ATTRIBUTE = XS_ATTRIBUTE;
        public const int XSD_ATTRIBUTE_GROUP = XS_ATTRIBUTE_GROUP;
        public const int XSD_CHOICE = XS_CHOICE;
        public const int XSD_COMPLEX_CONTENT = XS_COMPLEX_CONTENT;
        public const int XSD_COMPLEX_TYPE = XS_COMPLEX_TYPE;
        public const int XSD_DEFAULT_OPEN_CONTENT = XS_DEFAULT_OPEN_CONTENT;
        public const int XSD_DOCUMENTATION = XS_DOCUMENTATION;
        public const int XSD_ELEMENT = XS_ELEMENT;
        public const int XSD_ENUMERATION = XS_ENUMERATION;
        public const int XSD_EXPLICIT_TIMEZONE = XS_EXPLICIT_TIMEZONE;
        public const int XSD_EXTENSION = XS_EXTENSION;
        public const int XSD_FIELD = XS_FIELD;
        public const int XSD_FRACTION_DIGITS = XS_FRACTION_DIGITS;
        public const int XSD_GROUP = XS_GROUP;
        public const int XSD_IMPORT = XS_IMPORT;
        public const int XSD_INCLUDE = XS_INCLUDE;
        public const int XSD_KEY = XS_KEY;
        public const int XSD_KEYREF = XS_KEYREF;
        public const int XSD_LENGTH = XS_LENGTH;
        public const int XSD_LIST = XS_LIST;
        public const int XSD_MAX_EXCLUSIVE = XS_MAX_EXCLUSIVE;
        public const int XSD_MAX_INCLUSIVE = XS_MAX_INCLUSIVE;
        public const int XSD_MAX_LENGTH = XS_MAX_LENGTH;
        public const int XSD_MAX_SCALE = XS_MAX_SCALE;
        public const int XSD_MIN_EXCLUSIVE = XS_MIN_EXCLUSIVE;
        public const int XSD_MIN_INCLUSIVE = XS_MIN_INCLUSIVE;
        public const int XSD_MIN_LENGTH = XS_MIN_LENGTH;
        public const int XSD_MIN_SCALE = XS_MIN_SCALE;
        public const int XSD_OPEN_CONTENT = XS_OPEN_CONTENT;
        public const int XSD_OVERRIDE = XS_OVERRIDE;
        public const int XSD_PATTERN = XS_PATTERN;
        public const int XSD_REDEFINE = XS_REDEFINE;
        public const int XSD_RESTRICTION = XS_RESTRICTION;
        public const int XSD_SCHEMA = XS_SCHEMA;
        public const int XSD_SELECTOR = XS_SELECTOR;
        public const int XSD_SEQUENCE = XS_SEQUENCE;
        public const int XSD_SIMPLE_CONTENT = XS_SIMPLE_CONTENT;
        public const int XSD_SIMPLE_TYPE = XS_SIMPLE_TYPE;
        public const int XSD_TOTAL_DIGITS = XS_TOTAL_DIGITS;
        public const int XSD_UNION = XS_UNION;
        public const int XSD_UNIQUE = XS_UNIQUE;
        public const int XSD_WHITESPACE = XS_WHITESPACE;

        /// <summary>The name used in place of a schema component name that is missing or invalid.</summary>
        public static readonly StructuredQName SQ_XS_INVALID_NAME = new StructuredQName("saxon", NamespaceSaxon, "invalid-name");

        /// <summary>The variables in scope in an XQuery/XPath catch clause (err:code and friends).</summary>
        public static readonly StructuredQName[] errorVariables = {
            new StructuredQName("err", NamespaceErr, "code"),
            new StructuredQName("err", NamespaceErr, "description"),
            new StructuredQName("err", NamespaceErr, "value"),
            new StructuredQName("err", NamespaceErr, "module"),
            new StructuredQName("err", NamespaceErr, "line-number"),
            new StructuredQName("err", NamespaceErr, "column-number"),
            new StructuredQName("err", NamespaceErr, "additional")
        };

        private static readonly Dictionary<int, StructuredQName> byFingerprint = new Dictionary<int, StructuredQName>();
        private static readonly Dictionary<StructuredQName, int> byName = new Dictionary<StructuredQName, int>();

        static StandardNames()
        {
            register(NamespaceXS, "string", XS_STRING);
            register(NamespaceXS, "normalizedString", XS_NORMALIZED_STRING);
            register(NamespaceXS, "token", XS_TOKEN);
            register(NamespaceXS, "NMTOKENS", XS_NMTOKENS);
            register(NamespaceXS, "IDREFS", XS_IDREFS);
            register(NamespaceXS, "nonPositiveInteger", XS_NON_POSITIVE_INTEGER);
            register(NamespaceXS, "negativeInteger", XS_NEGATIVE_INTEGER);
            register(NamespaceXS, "long", XS_LONG);
            register(NamespaceXS, "int", XS_INT);
            register(NamespaceXS, "short", XS_SHORT);
            register(NamespaceXS, "byte", XS_BYTE);
            register(NamespaceXS, "nonNegativeInteger", XS_NON_NEGATIVE_INTEGER);
            register(NamespaceXS, "positiveInteger", XS_POSITIVE_INTEGER);
            register(NamespaceXS, "unsignedLong", XS_UNSIGNED_LONG);
            register(NamespaceXS, "unsignedInt", XS_UNSIGNED_INT);
            register(NamespaceXS, "unsignedShort", XS_UNSIGNED_SHORT);
            register(NamespaceXS, "unsignedByte", XS_UNSIGNED_BYTE);
            register(NamespaceXS, "language", XS_LANGUAGE);
            register(NamespaceXS, "NCName", XS_NCNAME);
            register(NamespaceXS, "error", XS_ERROR);
            register(NamespaceXS, "boolean", XS_BOOLEAN);
            register(NamespaceXS, "decimal", XS_DECIMAL);
            register(NamespaceXS, "float", XS_FLOAT);
            register(NamespaceXS, "double", XS_DOUBLE);
            register(NamespaceXS, "duration", XS_DURATION);
            register(NamespaceXS, "dateTime", XS_DATE_TIME);
            register(NamespaceXS, "time", XS_TIME);
            register(NamespaceXS, "date", XS_DATE);
            register(NamespaceXS, "gYearMonth", XS_G_YEAR_MONTH);
            register(NamespaceXS, "gYear", XS_G_YEAR);
            register(NamespaceXS, "gMonthDay", XS_G_MONTH_DAY);
            register(NamespaceXS, "gDay", XS_G_DAY);
            register(NamespaceXS, "gMonth", XS_G_MONTH);
            register(NamespaceXS, "hexBinary", XS_HEX_BINARY);
            register(NamespaceXS, "base64Binary", XS_BASE64_BINARY);
            register(NamespaceXS, "anyURI", XS_ANY_URI);
            register(NamespaceXS, "QName", XS_QNAME);
            register(NamespaceXS, "NOTATION", XS_NOTATION);
            register(NamespaceXS, "integer", XS_INTEGER);
            register(NamespaceXS, "Name", XS_NAME);
            register(NamespaceXS, "NMTOKEN", XS_NMTOKEN);
            register(NamespaceXS, "ID", XS_ID);
            register(NamespaceXS, "IDREF", XS_IDREF);
            register(NamespaceXS, "ENTITY", XS_ENTITY);
            register(NamespaceXS, "ENTITIES", XS_ENTITIES);
            register(NamespaceXS, "untyped", XS_UNTYPED);
            register(NamespaceXS, "untypedAtomic", XS_UNTYPED_ATOMIC);
            register(NamespaceXS, "anyAtomicType", XS_ANY_ATOMIC_TYPE);
            register(NamespaceXS, "yearMonthDuration", XS_YEAR_MONTH_DURATION);
            register(NamespaceXS, "dayTimeDuration", XS_DAY_TIME_DURATION);
            register(NamespaceXS, "dateTimeStamp", XS_DATE_TIME_STAMP);
            register(NamespaceXS, "anyType", XS_ANY_TYPE);
            register(NamespaceXS, "anySimpleType", XS_ANY_SIMPLE_TYPE);
            register(NamespaceXS, "all", XS_ALL);
            register(NamespaceXS, "alternative", XS_ALTERNATIVE);
            register(NamespaceXS, "annotation", XS_ANNOTATION);
            register(NamespaceXS, "any", XS_ANY);
            register(NamespaceXS, "anyAttribute", XS_ANY_ATTRIBUTE);
            register(NamespaceXS, "appinfo", XS_APPINFO);
            register(NamespaceXS, "assert", XS_ASSERT);
            register(NamespaceXS, "assertion", XS_ASSERTION);
            register(NamespaceXS, "attribute", XS_ATTRIBUTE);
            register(NamespaceXS, "attributeGroup", XS_ATTRIBUTE_GROUP);
            register(NamespaceXS, "choice", XS_CHOICE);
            register(NamespaceXS, "complexContent", XS_COMPLEX_CONTENT);
            register(NamespaceXS, "complexType", XS_COMPLEX_TYPE);
            register(NamespaceXS, "defaultOpenContent", XS_DEFAULT_OPEN_CONTENT);
            register(NamespaceXS, "documentation", XS_DOCUMENTATION);
            register(NamespaceXS, "element", XS_ELEMENT);
            register(NamespaceXS, "enumeration", XS_ENUMERATION);
            register(NamespaceXS, "explicitTimezone", XS_EXPLICIT_TIMEZONE);
            register(NamespaceXS, "extension", XS_EXTENSION);
            register(NamespaceXS, "field", XS_FIELD);
            register(NamespaceXS, "fractionDigits", XS_FRACTION_DIGITS);
            register(NamespaceXS, "group", XS_GROUP);
            register(NamespaceXS, "import", XS_IMPORT);
            register(NamespaceXS, "include", XS_INCLUDE);
            register(NamespaceXS, "key", XS_KEY);
            register(NamespaceXS, "keyref", XS_KEYREF);
            register(NamespaceXS, "length", XS_LENGTH);
            register(NamespaceXS, "list", XS_LIST);
            register(NamespaceXS, "maxExclusive", XS_MAX_EXCLUSIVE);
            register(NamespaceXS, "maxInclusive", XS_MAX_INCLUSIVE);
            register(NamespaceXS, "maxLength", XS_MAX_LENGTH);
            register(NamespaceXS, "maxScale", XS_MAX_SCALE);
            register(NamespaceXS, "minExclusive", XS_MIN_EXCLUSIVE);
            register(NamespaceXS, "minInclusive", XS_MIN_INCLUSIVE);
            register(NamespaceXS, "minLength", XS_MIN_LENGTH);
            register(NamespaceXS, "minScale", XS_MIN_SCALE);
            register(NamespaceXS, "notation", XSD_NOTATION);
            register(NamespaceXS, "openContent", XS_OPEN_CONTENT);
            register(NamespaceXS, "override", XS_OVERRIDE);
            register(NamespaceXS, "pattern", XS_PATTERN);
            register(NamespaceXS, "redefine", XS_REDEFINE);
            register(NamespaceXS, "restriction", XS_RESTRICTION);
            register(NamespaceXS, "schema", XS_SCHEMA);
            register(NamespaceXS, "selector", XS_SELECTOR);
            register(NamespaceXS, "sequence", XS_SEQUENCE);
            register(NamespaceXS, "simpleContent", XS_SIMPLE_CONTENT);
            register(NamespaceXS, "simpleType", XS_SIMPLE_TYPE);
            register(NamespaceXS, "totalDigits", XS_TOTAL_DIGITS);
            register(NamespaceXS, "union", XS_UNION);
            register(NamespaceXS, "unique", XS_UNIQUE);
            register(NamespaceXS, "whiteSpace", XS_WHITESPACE);
            register(NamespaceXML, "base", XML_BASE);
            register(NamespaceXML, "space", XML_SPACE);
            register(NamespaceXML, "id", XML_ID);
            register(NamespaceXSLT, "accumulator-rule", XSL_ACCUMULATOR_RULE);
            register(NamespaceXSLT, "function", XSL_FUNCTION);
            register(NamespaceXSLT, "attribute-set", XSL_ATTRIBUTE_SET);
            register(NamespaceXSLT, "variable", XSL_VARIABLE);
            register(NamespaceXSLT, "mode", XSL_MODE);
            register(NamespaceXSLT, "accumulator", XSL_ACCUMULATOR);
            register(NamespaceSaxon, "param", SAXON_PARAM);
            register(NamespaceSaxon, "preprocess", SAXON_PREPROCESS);
            register(NamespaceSaxon, "matching-substring", SAXON_MATCHING_SUBSTRING);
            register(NamespaceSaxon, "non-matching-substring", SAXON_NON_MATCHING_SUBSTRING);
            register(NamespaceXSI, "type", XSI_TYPE);
            register(NamespaceXSI, "nil", XSI_NIL);
            register(NamespaceXSI, "schemaLocation", XSI_SCHEMA_LOCATION);
            register(NamespaceXSI, "noNamespaceSchemaLocation", XSI_NO_NAMESPACE_SCHEMA_LOCATION);
        }

        private static void register(string uri, string local, int fp)
        {
            string prefix = uri == NamespaceXML ? "xml" : uri == NamespaceXS ? "xs" : uri == NamespaceXSI ? "xsi"
                : uri == NamespaceXSLT ? "xsl" : "saxon";
            StructuredQName name = new StructuredQName(prefix, uri, local);
            byFingerprint[fp] = name;
            byName[name] = fp;
        }

        /// <summary>The fingerprint of a standard name, or -1 if the name is not one of them.</summary>
        public static int getFingerprint(string uri, string localName)
        {
            return byName.TryGetValue(new StructuredQName("", uri, localName), out int fp) ? fp : -1;
        }

        /// <summary>The name for a standard fingerprint, or null if the number is not one of them.</summary>
        public static StructuredQName getStructuredQName(int fingerprint)
        {
            return byFingerprint.TryGetValue(fingerprint, out StructuredQName name) ? name : null;
        }
    }
}
