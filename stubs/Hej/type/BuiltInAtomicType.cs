// Plain stand-in for the core engine's BuiltInAtomicType: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>
    /// One of the atomic types built in to XML Schema (xs:string, xs:integer ...), plus
    /// xs:anyAtomicType and xs:untypedAtomic. Each knows its fingerprint, base type and primitive type.
    /// </summary>
    public sealed class BuiltInAtomicType : AtomicType
    {
        internal const string XS = Saxon.Hej.lib.NamespaceConstant.SCHEMA;

        private static readonly Dictionary<int, BuiltInAtomicType> byFingerprint = new Dictionary<int, BuiltInAtomicType>();

        public static readonly BuiltInAtomicType ANY_ATOMIC = new BuiltInAtomicType(StandardNames.XS_ANY_ATOMIC_TYPE, "anyAtomicType", null, "A", UType.ANY_ATOMIC);
        public static readonly BuiltInAtomicType STRING = new BuiltInAtomicType(StandardNames.XS_STRING, "string", ANY_ATOMIC, "S", UType.STRING);
        public static readonly BuiltInAtomicType BOOLEAN = new BuiltInAtomicType(StandardNames.XS_BOOLEAN, "boolean", ANY_ATOMIC, "B", UType.BOOLEAN);
        public static readonly BuiltInAtomicType DECIMAL = new BuiltInAtomicType(StandardNames.XS_DECIMAL, "decimal", ANY_ATOMIC, "D", UType.DECIMAL);
        public static readonly BuiltInAtomicType FLOAT = new BuiltInAtomicType(StandardNames.XS_FLOAT, "float", ANY_ATOMIC, "F", UType.FLOAT);
        public static readonly BuiltInAtomicType DOUBLE = new BuiltInAtomicType(StandardNames.XS_DOUBLE, "double", ANY_ATOMIC, "O", UType.DOUBLE);
        public static readonly BuiltInAtomicType DURATION = new BuiltInAtomicType(StandardNames.XS_DURATION, "duration", ANY_ATOMIC, "R", UType.DURATION);
        public static readonly BuiltInAtomicType DATE_TIME = new BuiltInAtomicType(StandardNames.XS_DATE_TIME, "dateTime", ANY_ATOMIC, "M", UType.DATE_TIME);
        public static readonly BuiltInAtomicType DATE = new BuiltInAtomicType(StandardNames.XS_DATE, "date", ANY_ATOMIC, "A", UType.DATE);
        public static readonly BuiltInAtomicType TIME = new BuiltInAtomicType(StandardNames.XS_TIME, "time", ANY_ATOMIC, "T", UType.TIME);
        public static readonly BuiltInAtomicType G_YEAR_MONTH = new BuiltInAtomicType(StandardNames.XS_G_YEAR_MONTH, "gYearMonth", ANY_ATOMIC, "G", UType.G_YEAR_MONTH);
        public static readonly BuiltInAtomicType G_YEAR = new BuiltInAtomicType(StandardNames.XS_G_YEAR, "gYear", ANY_ATOMIC, "X", UType.G_YEAR);
        public static readonly BuiltInAtomicType G_MONTH_DAY = new BuiltInAtomicType(StandardNames.XS_G_MONTH_DAY, "gMonthDay", ANY_ATOMIC, "I", UType.G_MONTH_DAY);
        public static readonly BuiltInAtomicType G_DAY = new BuiltInAtomicType(StandardNames.XS_G_DAY, "gDay", ANY_ATOMIC, "J", UType.G_DAY);
        public static readonly BuiltInAtomicType G_MONTH = new BuiltInAtomicType(StandardNames.XS_G_MONTH, "gMonth", ANY_ATOMIC, "K", UType.G_MONTH);
        public static readonly BuiltInAtomicType HEX_BINARY = new BuiltInAtomicType(StandardNames.XS_HEX_BINARY, "hexBinary", ANY_ATOMIC, "H", UType.HEX_BINARY);
        public static readonly BuiltInAtomicType BASE64_BINARY = new BuiltInAtomicType(StandardNames.XS_BASE64_BINARY, "base64Binary", ANY_ATOMIC, "2", UType.BASE64_BINARY);
        public static readonly BuiltInAtomicType ANY_URI = new BuiltInAtomicType(StandardNames.XS_ANY_URI, "anyURI", ANY_ATOMIC, "U", UType.ANY_URI);
        public static readonly BuiltInAtomicType QNAME = new BuiltInAtomicType(StandardNames.XS_QNAME, "QName", ANY_ATOMIC, "Q", UType.QNAME);
        public static readonly BuiltInAtomicType NOTATION = new BuiltInAtomicType(StandardNames.XS_NOTATION, "NOTATION", ANY_ATOMIC, "N", UType.NOTATION);
        public static readonly BuiltInAtomicType UNTYPED_ATOMIC = new BuiltInAtomicType(StandardNames.XS_UNTYPED_ATOMIC, "untypedAtomic", ANY_ATOMIC, "Z", UType.UNTYPED_ATOMIC);

        public static readonly BuiltInAtomicType INTEGER = new BuiltInAtomicType(StandardNames.XS_INTEGER, "integer", DECIMAL, "I", null);
        public static readonly BuiltInAtomicType NON_POSITIVE_INTEGER = new BuiltInAtomicType(StandardNames.XS_NON_POSITIVE_INTEGER, "nonPositiveInteger", INTEGER, "N", null);
        public static readonly BuiltInAtomicType NEGATIVE_INTEGER = new BuiltInAtomicType(StandardNames.XS_NEGATIVE_INTEGER, "negativeInteger", NON_POSITIVE_INTEGER, "N", null);
        public static readonly BuiltInAtomicType LONG = new BuiltInAtomicType(StandardNames.XS_LONG, "long", INTEGER, "L", null);
        public static readonly BuiltInAtomicType INT = new BuiltInAtomicType(StandardNames.XS_INT, "int", LONG, "I", null);
        public static readonly BuiltInAtomicType SHORT = new BuiltInAtomicType(StandardNames.XS_SHORT, "short", INT, "S", null);
        public static readonly BuiltInAtomicType BYTE = new BuiltInAtomicType(StandardNames.XS_BYTE, "byte", SHORT, "B", null);
        public static readonly BuiltInAtomicType NON_NEGATIVE_INTEGER = new BuiltInAtomicType(StandardNames.XS_NON_NEGATIVE_INTEGER, "nonNegativeInteger", INTEGER, "P", null);
        public static readonly BuiltInAtomicType POSITIVE_INTEGER = new BuiltInAtomicType(StandardNames.XS_POSITIVE_INTEGER, "positiveInteger", NON_NEGATIVE_INTEGER, "P", null);
        public static readonly BuiltInAtomicType UNSIGNED_LONG = new BuiltInAtomicType(StandardNames.XS_UNSIGNED_LONG, "unsignedLong", NON_NEGATIVE_INTEGER, "U", null);
        public static readonly BuiltInAtomicType UNSIGNED_INT = new BuiltInAtomicType(StandardNames.XS_UNSIGNED_INT, "unsignedInt", UNSIGNED_LONG, "I", null);
        public static readonly BuiltInAtomicType UNSIGNED_SHORT = new BuiltInAtomicType(StandardNames.XS_UNSIGNED_SHORT, "unsignedShort", UNSIGNED_INT, "S", null);
        public static readonly BuiltInAtomicType UNSIGNED_BYTE = new BuiltInAtomicType(StandardNames.XS_UNSIGNED_BYTE, "unsignedByte", UNSIGNED_SHORT, "B", null);

        public static readonly BuiltInAtomicType DAY_TIME_DURATION = new BuiltInAtomicType(StandardNames.XS_DAY_TIME_DURATION, "dayTimeDuration", DURATION, "D", null);
        public static readonly BuiltInAtomicType YEAR_MONTH_DURATION = new BuiltInAtomicType(StandardNames.XS_YEAR_MONTH_DURATION, "yearMonthDuration", DURATION, "Y", null);
        public static readonly BuiltInAtomicType DATE_TIME_STAMP = new BuiltInAtomicType(StandardNames.XS_DATE_TIME_STAMP, "dateTimeStamp", DATE_TIME, "S", null);

        public static readonly BuiltInAtomicType NORMALIZED_STRING = new BuiltInAtomicType(StandardNames.XS_NORMALIZED_STRING, "normalizedString", STRING, "N", null);
        public static readonly BuiltInAtomicType TOKEN = new BuiltInAtomicType(StandardNames.XS_TOKEN, "token", NORMALIZED_STRING, "T", null);
        public static readonly BuiltInAtomicType LANGUAGE = new BuiltInAtomicType(StandardNames.XS_LANGUAGE, "language", TOKEN, "L", null);
        public static readonly BuiltInAtomicType NMTOKEN = new BuiltInAtomicType(StandardNames.XS_NMTOKEN, "NMTOKEN", TOKEN, "K", null);
        public static readonly BuiltInAtomicType NAME = new BuiltInAtomicType(StandardNames.XS_NAME, "Name", TOKEN, "M", null);
        public static readonly BuiltInAtomicType NCNAME = new BuiltInAtomicType(StandardNames.XS_NCNAME, "NCName", NAME, "C", null);
        public static readonly BuiltInAtomicType ID = new BuiltInAtomicType(StandardNames.XS_ID, "ID", NCNAME, "I", null);
        public static readonly BuiltInAtomicType IDREF = new BuiltInAtomicType(StandardNames.XS_IDREF, "IDREF", NCNAME, "R", null);
        public static readonly BuiltInAtomicType ENTITY = new BuiltInAtomicType(StandardNames.XS_ENTITY, "ENTITY", NCNAME, "E", null);

        private readonly int fingerprint;
        private readonly string localName;
        private readonly BuiltInAtomicType baseType;
        private readonly BuiltInAtomicType primitive;
        private readonly string alphaCode;
        private readonly UType uType;

        private BuiltInAtomicType(int fingerprint, string localName, BuiltInAtomicType baseType, string codeLetters, UType uType)
        {
            this.fingerprint = fingerprint;
            this.localName = localName;
            this.baseType = baseType;
            // The primitive types are the direct restrictions of xs:anyAtomicType; xs:integer is
            // treated as the primitive type of the integer types.
            this.primitive = baseType == null || baseType.baseType == null || fingerprint == StandardNames.XS_INTEGER
                ? this : baseType.primitive;
            this.alphaCode = baseType == null ? codeLetters : baseType.alphaCode + codeLetters;
            this.uType = uType ?? baseType.uType;
            byFingerprint[fingerprint] = this;
        }

        /// <summary>The built-in atomic type with this fingerprint, or null.</summary>
        internal static BuiltInAtomicType getSchemaType(int fingerprint)
        {
            return byFingerprint.TryGetValue(fingerprint, out BuiltInAtomicType t) ? t : null;
        }

        /// <summary>Static analysis of content constructed for a node of a simple type: needs the expression analyser.</summary>
        public static void analyzeContentExpression(SimpleType simpleType, Expression expression, int kind)
        {
            throw new NotSupportedException("BuiltInAtomicType.analyzeContentExpression: needs the full engine, which this stand-in does not contain");
        }

        public string getName() => localName;
        public string getTargetNamespace() => XS;
        public int getFingerprint() => fingerprint;
        public string getDisplayName() => "xs:" + localName;
        public StructuredQName getStructuredQName() => new StructuredQName("xs", XS, localName);
        public StructuredQName getTypeName() => getStructuredQName();
        public string getEQName() => "Q{" + XS + "}" + localName;
        public string getDescription() => getDisplayName();
        public bool isAnonymousType() => false;
        public int getFinalProhibitions() => 0;
        public bool isComplexType() => false;
        public bool isSimpleType() => true;
        public bool isAtomicType() => true;
        public bool isPlainType() => true;
        public bool isListType() => false;
        public bool isUnionType() => false;
        public bool isBuiltInType() => true;
        /// <summary>
        /// Here xs:integer gives false, as its base xs:decimal is not xs:anyAtomicType; the
        /// engine's isPrimitiveType counts xs:integer as a primitive type.
        /// </summary>
        public bool isPrimitiveType() => baseType != null && baseType.baseType == null;
        public bool isIdType() => derivesFrom(ID);
        public bool isIdRefType() => derivesFrom(IDREF);
        public int getBlock() => 0;
        public int getDerivationMethod() => SchemaType.DERIVATION_RESTRICTION;
        public bool allowsDerivation(int derivation) => true;
        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;
        public int getRedefinitionLevel() => 0;
        public UType getUType() => uType;
        public ItemType getPrimitiveItemType() => primitive;
        public int getPrimitiveType() => primitive.fingerprint;
        public PlainType getAtomizedItemType() => this;
        public string getBasicAlphaCode() => alphaCode;
        public string toExportString() => getEQName();
        public SchemaType getBuiltInBaseType() => this;

        /// <summary>The base type: xs:anySimpleType for xs:anyAtomicType.</summary>
        public SchemaType getBaseType()
        {
            return baseType == null ? (SchemaType)AnySimpleType.getInstance() : baseType;
        }

        public bool isNamespaceSensitive()
        {
            return primitive == QNAME || primitive == NOTATION;
        }

        /// <summary>Ordered unless derived from xs:duration (other than its two ordered subtypes), xs:QName, xs:NOTATION, binary types.</summary>
        public bool isOrdered(bool optimistic)
        {
            if (derivesFrom(DAY_TIME_DURATION) || derivesFrom(YEAR_MONTH_DURATION))
            {
                return true;
            }
            if (this == ANY_ATOMIC)
            {
                return optimistic;
            }
            return primitive != DURATION && primitive != QNAME && primitive != NOTATION
                   && primitive != HEX_BINARY && primitive != BASE64_BINARY;
        }

        /// <summary>Whitespace handling: preserve for xs:string, replace for xs:normalizedString, collapse otherwise.</summary>
        public int getWhitespaceAction()
        {
            if (this == STRING || this == UNTYPED_ATOMIC || this == ANY_ATOMIC)
            {
                return Whitespace.PRESERVE;
            }
            if (this == NORMALIZED_STRING)
            {
                return Whitespace.REPLACE;
            }
            return Whitespace.COLLAPSE;
        }

        /// <summary>Priority of a type pattern: 1 - 0.5^N, N being the number of steps down from xs:anyAtomicType.</summary>
        public double getDefaultPriority()
        {
            double result = 1.0;
            for (BuiltInAtomicType t = this; t.baseType != null; t = t.baseType)
            {
                result *= 0.5;
            }
            return 1 - result;
        }

        /// <summary>True if this type is the given type or derived from it by restriction.</summary>
        internal bool derivesFrom(BuiltInAtomicType other)
        {
            for (BuiltInAtomicType t = this; t != null; t = t.baseType)
            {
                if (t == other)
                {
                    return true;
                }
            }
            return false;
        }

        public bool isSameType(SchemaType other)
        {
            return other is BuiltInAtomicType b && b.fingerprint == fingerprint;
        }

        public bool matches(Item item, TypeHierarchy th)
        {
            if (!(item is AtomicValue av))
            {
                return false;
            }
            for (SchemaType t = av.getItemType(); t != null; t = t.getBaseType())
            {
                if (isSameType(t))
                {
                    return true;
                }
                if (!t.isAtomicType())
                {
                    return false;
                }
            }
            return false;
        }

        public void checkTypeDerivationIsOK(SchemaType @base, int block)
        {
            for (SchemaType t = this; t != null; t = t.getBaseType())
            {
                if (t.isSameType(@base) || (t is AnySimpleType && @base is AnyType))
                {
                    return;
                }
                if (t is AnySimpleType)
                {
                    break;
                }
            }
            throw new SchemaException("Type " + getDescription() + " is not validly derived from type " + @base.getDescription());
        }

        public StringConverter getStringConverter(ConversionRules rules)
        {
            return new StringConverter.StringToBuiltIn(this, rules);
        }

        public AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            StringConverter converter = getStringConverter(rules);
            if (isNamespaceSensitive())
            {
                converter = (StringConverter)converter.setNamespaceResolver(resolver);
            }
            return converter.convertString(value).asAtomic();
        }

        public ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            StringConverter converter = getStringConverter(rules);
            if (isNamespaceSensitive())
            {
                converter = (StringConverter)converter.setNamespaceResolver(nsResolver);
            }
            return converter.validate(value);
        }

        /// <summary>Checks a value already converted to the primitive type against the constraints of this type.</summary>
        public ValidationFailure validate(AtomicValue primValue, UnicodeString lexicalValue, ConversionRules rules)
        {
            ConversionResult r = getStringConverter(rules).convertString(lexicalValue ?? primValue.getUnicodeStringValue());
            return r as ValidationFailure;
        }

        public AtomicSequence atomize(NodeInfo node)
        {
            if (isNamespaceSensitive())
            {
                // The engine atomizes a QName or NOTATION value by resolving its prefix against
                // the node's in-scope namespaces; this stub throws for these types instead.
                throw new NotSupportedException("Atomizing a node of a namespace-sensitive type: needs the full engine, which this stand-in does not contain");
            }
            // A new ConversionRules is made here, where the engine takes the conversion rules of
            // the node's configuration.
            return getTypedValue(node.getUnicodeStringValue(), null, new ConversionRules());
        }

        public Function getComponentAsFunction()
        {
            throw new NotSupportedException("BuiltInAtomicType.getComponentAsFunction: needs the full engine, which this stand-in does not contain");
        }

        public override string ToString()
        {
            return getDisplayName();
        }
    }
}
