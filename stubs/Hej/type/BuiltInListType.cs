// Plain stand-in for the core engine's BuiltInListType: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>
    /// A built-in list type: xs:IDREFS, xs:ENTITIES, xs:NMTOKENS, and the list of xs:anyURI used for
    /// xsi:schemaLocation. A value is a whitespace-separated list of items of the item type.
    /// </summary>
    public sealed class BuiltInListType : ListType
    {
        private static readonly Dictionary<int, BuiltInListType> byFingerprint = new Dictionary<int, BuiltInListType>();

        public static readonly BuiltInListType IDREFS = new BuiltInListType(StandardNames.XS_IDREFS, "IDREFS", BuiltInAtomicType.IDREF);
        public static readonly BuiltInListType ENTITIES = new BuiltInListType(StandardNames.XS_ENTITIES, "ENTITIES", BuiltInAtomicType.ENTITY);
        public static readonly BuiltInListType NMTOKENS = new BuiltInListType(StandardNames.XS_NMTOKENS, "NMTOKENS", BuiltInAtomicType.NMTOKEN);
        /// <summary>The unnamed list of xs:anyURI (the type of xsi:schemaLocation).</summary>
        public static readonly BuiltInListType ANY_URIS = new BuiltInListType(-1, null, BuiltInAtomicType.ANY_URI);

        private readonly int fingerprint;
        private readonly string localName;
        private readonly BuiltInAtomicType itemType;

        private BuiltInListType(int fingerprint, string localName, BuiltInAtomicType itemType)
        {
            this.fingerprint = fingerprint;
            this.localName = localName;
            this.itemType = itemType;
            if (localName != null)
            {
                byFingerprint[fingerprint] = this;
            }
        }

        internal static BuiltInListType getListType(int fingerprint)
        {
            return byFingerprint.TryGetValue(fingerprint, out BuiltInListType t) ? t : null;
        }

        public SimpleType getItemType() => itemType;
        public string getName() => localName;
        public string getTargetNamespace() => localName == null ? null : BuiltInAtomicType.XS;
        public int getFingerprint() => fingerprint;
        public string getDisplayName() => localName == null ? "list of xs:anyURI" : "xs:" + localName;
        public StructuredQName getStructuredQName() => localName == null ? null : new StructuredQName("xs", BuiltInAtomicType.XS, localName);
        public string getEQName() => localName == null ? null : "Q{" + BuiltInAtomicType.XS + "}" + localName;
        public string getDescription() => getDisplayName();
        public bool isAnonymousType() => localName == null;
        public int getFinalProhibitions() => 0;
        public bool isComplexType() => false;
        public bool isSimpleType() => true;
        public bool isAtomicType() => false;
        public bool isIdType() => false;
        public bool isIdRefType() => this == IDREFS;
        public int getBlock() => 0;
        public SchemaType getBaseType() => AnySimpleType.getInstance();
        public int getDerivationMethod() => SchemaType.DERIVATION_LIST;
        public bool allowsDerivation(int derivation) => true;
        public bool isSameType(SchemaType other) => ReferenceEquals(other, this);
        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;
        public int getRedefinitionLevel() => 0;
        public bool isListType() => true;
        public bool isUnionType() => false;
        public bool isBuiltInType() => true;
        public SchemaType getBuiltInBaseType() => this;
        public bool isNamespaceSensitive() => false;
        public int getWhitespaceAction() => Whitespace.COLLAPSE;

        public void checkTypeDerivationIsOK(SchemaType @base, int block)
        {
            if (!isSameType(@base) && !(@base is AnySimpleType) && !(@base is AnyType))
            {
                throw new SchemaException("Type " + getDescription() + " is not validly derived from " + @base.getDescription());
            }
        }

        /// <summary>The typed values of the tokens, each of the item type.</summary>
        public AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            List<AtomicValue> items = new List<AtomicValue>();
            Whitespace.Tokenizer tok = new Whitespace.Tokenizer(value);
            StringValue token;
            while ((token = tok.next()) != null)
            {
                items.Add(itemType.getStringConverter(rules).convertString(token.getUnicodeStringValue()).asAtomic());
            }
            return items.Count == 1 ? items[0] : new AtomicArray(items);
        }

        /// <summary>Valid if there is at least one token and every token is valid for the item type.</summary>
        public ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            Whitespace.Tokenizer tok = new Whitespace.Tokenizer(value);
            StringValue token;
            int count = 0;
            while ((token = tok.next()) != null)
            {
                count++;
                ValidationFailure f = itemType.validateContent(token.getUnicodeStringValue(), nsResolver, rules);
                if (f != null)
                {
                    return f;
                }
            }
            return count == 0 ? new ValidationFailure("A value of type " + getDisplayName() + " must contain at least one item", "FORG0001") : null;
        }

        public AtomicSequence atomize(NodeInfo node)
        {
            return getTypedValue(node.getUnicodeStringValue(), null, new ConversionRules());
        }

        /// <summary>
        /// This stub throws NotSupportedException here, unlike Saxon, where a schema type returns a
        /// function item through which its component properties can be read.
        /// </summary>
        public Function getComponentAsFunction()
        {
            throw new NotSupportedException("BuiltInListType.getComponentAsFunction: needs the full engine, which this stand-in does not contain");
        }

        public override string ToString() => getDisplayName();
    }
}
