// Plain stand-in for the core engine's ErrorType: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>
    /// xs:error, the type with no instances: as an item type it matches nothing, as a simple type
    /// every value is invalid.
    /// </summary>
    public sealed class ErrorType : NodeTest, SimpleType, UnionType
    {
        private static readonly ErrorType INSTANCE = new ErrorType();

        private ErrorType()
        {
        }

        public static ErrorType getInstance() => INSTANCE;

        public override UType getUType() => UType.VOID;
        public override bool matches(int nodeKind, NodeName name, SchemaType annotation) => false;
        public override bool test(NodeInfo node) => false;

        public string getName() => "error";
        public string getTargetNamespace() => BuiltInAtomicType.XS;
        public int getFingerprint() => StandardNames.XS_ERROR;
        public string getDisplayName() => "xs:error";
        public StructuredQName getStructuredQName() => new StructuredQName("xs", BuiltInAtomicType.XS, "error");
        public string getEQName() => "Q{" + BuiltInAtomicType.XS + "}error";
        public string getDescription() => getDisplayName();
        public bool isAnonymousType() => false;
        public int getFinalProhibitions() => 0;
        public bool isComplexType() => false;
        public bool isSimpleType() => true;
        public bool isIdType() => false;
        public bool isIdRefType() => false;
        public int getBlock() => 0;
        public SchemaType getBaseType() => AnySimpleType.getInstance();
        public int getDerivationMethod() => SchemaType.DERIVATION_UNION;
        public bool allowsDerivation(int derivation) => true;
        public bool isSameType(SchemaType other) => other is ErrorType;
        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;
        public int getRedefinitionLevel() => 0;
        public bool isListType() => false;
        public bool isUnionType() => true;
        public bool isBuiltInType() => true;
        public SchemaType getBuiltInBaseType() => this;
        public bool isNamespaceSensitive() => false;
        public int getWhitespaceAction() => Whitespace.COLLAPSE;

        public void checkTypeDerivationIsOK(SchemaType @base, int block)
        {
            if (!(@base is ErrorType) && !(@base is AnySimpleType) && !(@base is AnyType))
            {
                throw new SchemaException("Type xs:error is not validly derived from " + @base.getDescription());
            }
        }

        public AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
        {
            throw validateContent(value, resolver, rules).makeException();
        }

        public ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
        {
            return new ValidationFailure("No value is valid against type xs:error", "FORG0001");
        }

        public AtomicSequence atomize(NodeInfo node)
        {
            throw validateContent(node.getUnicodeStringValue(), null, null).makeException();
        }

        /// <summary>
        /// This stub throws NotSupportedException here, unlike Saxon, which returns a function item
        /// giving access to the component properties of xs:error.
        /// </summary>
        public Function getComponentAsFunction()
        {
            throw new NotSupportedException("ErrorType.getComponentAsFunction: needs the full engine, which this stand-in does not contain");
        }

        public override string ToString() => getDisplayName();
    }
}
