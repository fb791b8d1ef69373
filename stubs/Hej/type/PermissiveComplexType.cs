// Plain stand-in for the core engine's built-in complex types xs:anyType and xs:untyped:
// the members the two share (any attributes, any content, mixed).
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Hej.type
{
    /// <summary>Shared part of AnyType and Untyped: a built-in complex type that permits anything.</summary>
    public abstract class PermissiveComplexType : ComplexType
    {
        public abstract string getName();
        public abstract int getFingerprint();
        public abstract SchemaType getBaseType();
        public abstract bool isSameType(SchemaType other);
        public string getDisplayName() => "xs:" + getName();

        public string getTargetNamespace() => BuiltInAtomicType.XS;
        public string getDescription() => getDisplayName();
        public bool isAnonymousType() => false;
        public int getFinalProhibitions() => 0;
        public StructuredQName getStructuredQName() => new StructuredQName("xs", BuiltInAtomicType.XS, getName());
        public string getEQName() => "Q{" + BuiltInAtomicType.XS + "}" + getName();
        public bool isComplexType() => true;
        public bool isSimpleType() => false;
        public bool isAtomicType() => false;
        public bool isIdType() => false;
        public bool isIdRefType() => false;
        public int getBlock() => 0;
        public int getDerivationMethod() => SchemaType.DERIVATION_RESTRICTION;
        public bool allowsDerivation(int derivation) => true;
        public SchemaValidationStatus getValidationStatus() => SchemaValidationStatus.VALIDATED;
        public int getRedefinitionLevel() => 0;
        public ComplexVariety getVariety() => ComplexVariety.MIXED;
        public bool isAbstract() => false;
        public bool isSimpleContent() => false;
        public bool isAllContent() => false;
        public SimpleType getSimpleContentType() => null;
        public bool isEmptyContent() => false;
        public bool isEmptiable() => true;
        public bool isMixedContent() => true;
        public int getDescendantElementCardinality(int elementFingerprint) => StaticProperty.ALLOWS_ZERO_OR_MORE;

        public void gatherAllPermittedDescendants(IntHashSet descendants)
        {
            descendants.add(-1);
        }

        public void checkTypeDerivationIsOK(SchemaType @base, int block)
        {
            if (!isSameType(@base) && !(@base is AnyType))
            {
                throw new SchemaException("Type " + getDescription() + " is not validly derived from " + @base.getDescription());
            }
        }

        /// <summary>The content of the node as xs:untypedAtomic.</summary>
        public AtomicSequence atomize(NodeInfo node)
        {
            return StringValue.makeUntypedAtomic(node.getUnicodeStringValue());
        }

        /// <summary>
        /// For both xs:anyType and xs:untyped, this stub throws NotSupportedException, unlike
        /// Saxon, which returns a function item exposing the type's component properties.
        /// </summary>
        public Function getComponentAsFunction()
        {
            throw new NotSupportedException(GetType().Name + ".getComponentAsFunction: needs the full engine, which this stand-in does not contain");
        }

        public override string ToString() => getDisplayName();
    }
}
