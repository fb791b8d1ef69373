// Plain stand-in for the core engine's AnySimpleType: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>xs:anySimpleType, the base of all simple types; its values are kept as untyped atomic.</summary>
    public sealed class AnySimpleType : SimpleType
    {
        private static readonly AnySimpleType INSTANCE = new AnySimpleType();

        private AnySimpleType()
        {
        }

        public static AnySimpleType getInstance() => INSTANCE;

        public string getName() => "anySimpleType";
        public string getTargetNamespace() => BuiltInAtomicType.XS;
        public int getFingerprint() => StandardNames.XS_ANY_SIMPLE_TYPE;
        public string getDisplayName() => "xs:anySimpleType";
        public StructuredQName getStructuredQName() => new StructuredQName("xs", BuiltInAtomicType.XS, "anySimpleType");
        public string getEQName() => "Q{" + BuiltInAtomicType.XS + "}anySimpleType";
        public string getDescription() => getDisplayName();
        public bool isAnonymousType() => false;
        public int getFinalProhibitions() => 0;
        public bool isComplexType() => false;
        public bool isSimpleType() => true;
        public bool isAtomicType() => false;
        public bool isIdType() => false;
        public bool isIdRefType() => false;
        public int getBlock() => 0;
        public SchemaType getBaseType() => AnyType.getInstance();
        public int getDerivationMethod() => SchemaType.DERIVATION_RESTRICTION;
        public bool allowsDerivation(int derivation) => true;
        public bool isSameType(SchemaType other) => other is AnySimpleType;
        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;
        public int getRedefinitionLevel() => 0;
        public bool isListType() => false;
        public bool isUnionType() => false;
        public bool isBuiltInType() => true;
        public SchemaType getBuiltInBaseType() => this;
        public bool isNamespaceSensitive() => false;
        public int getWhitespaceAction() => Whitespace.PRESERVE;

        public void checkTypeDerivationIsOK(SchemaType @base, int block)
        {
            if (!(@base is AnySimpleType) && !(@base is AnyType))
            {
                throw new SchemaException("Type xs:anySimpleType is not validly derived from " + @base.getDescription());
            }
        }

        public AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            return StringValue.makeUntypedAtomic(value);
        }

        public ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            return null;
        }

        public AtomicSequence atomize(NodeInfo node)
        {
            return StringValue.makeUntypedAtomic(node.getUnicodeStringValue());
        }

        public Function getComponentAsFunction()
        {
            throw new NotSupportedException("AnySimpleType.getComponentAsFunction: needs the full engine, which this stand-in does not contain");
        }

        public override string ToString() => getDisplayName();
    }
}
