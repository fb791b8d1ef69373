// Plain stand-in for the core engine's SequenceType: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>A sequence type: an item type with a cardinality (StaticProperty bits).</summary>
    public class SequenceType
    {
        public static readonly SequenceType ANY_SEQUENCE = new SequenceType(AnyItemType.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE);
        public static readonly SequenceType NON_EMPTY_SEQUENCE = new SequenceType(AnyItemType.getInstance(), StaticProperty.ALLOWS_ONE_OR_MORE);
        public static readonly SequenceType SINGLE_ITEM = new SequenceType(AnyItemType.getInstance(), StaticProperty.EXACTLY_ONE);
        public static readonly SequenceType OPTIONAL_ITEM = new SequenceType(AnyItemType.getInstance(), StaticProperty.ALLOWS_ZERO_OR_ONE);
        public static readonly SequenceType ATOMIC_SEQUENCE = new SequenceType(BuiltInAtomicType.ANY_ATOMIC, StaticProperty.ALLOWS_ZERO_OR_MORE);
        public static readonly SequenceType SINGLE_ATOMIC = new SequenceType(BuiltInAtomicType.ANY_ATOMIC, StaticProperty.EXACTLY_ONE);
        public static readonly SequenceType OPTIONAL_ATOMIC = new SequenceType(BuiltInAtomicType.ANY_ATOMIC, StaticProperty.ALLOWS_ZERO_OR_ONE);
        public static readonly SequenceType SINGLE_STRING = new SequenceType(BuiltInAtomicType.STRING, StaticProperty.EXACTLY_ONE);
        public static readonly SequenceType OPTIONAL_STRING = new SequenceType(BuiltInAtomicType.STRING, StaticProperty.ALLOWS_ZERO_OR_ONE);
        public static readonly SequenceType SINGLE_BOOLEAN = new SequenceType(BuiltInAtomicType.BOOLEAN, StaticProperty.EXACTLY_ONE);
        public static readonly SequenceType SINGLE_INTEGER = new SequenceType(BuiltInAtomicType.INTEGER, StaticProperty.EXACTLY_ONE);
        public static readonly SequenceType OPTIONAL_INTEGER = new SequenceType(BuiltInAtomicType.INTEGER, StaticProperty.ALLOWS_ZERO_OR_ONE);
        public static readonly SequenceType SINGLE_QNAME = new SequenceType(BuiltInAtomicType.QNAME, StaticProperty.EXACTLY_ONE);
        public static readonly SequenceType NODE_SEQUENCE = new SequenceType(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE);
        public static readonly SequenceType SINGLE_NODE = new SequenceType(AnyNodeTest.getInstance(), StaticProperty.EXACTLY_ONE);
        public static readonly SequenceType OPTIONAL_NODE = new SequenceType(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_ONE);
        public static readonly SequenceType FUNCTION_ITEM_SEQUENCE = new SequenceType(AnyFunctionType.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE);

        private readonly ItemType primaryType;
        private readonly int cardinality;

        public SequenceType(ItemType primaryType, int cardinality)
        {
            this.primaryType = primaryType;
            this.cardinality = cardinality;
        }

        /// <summary>
        /// This stub always builds a new instance, whereas Saxon's makeSequenceType can return a
        /// shared instance cached on the item type; compare results with Equals, not by reference.
        /// </summary>
        public static SequenceType makeSequenceType(ItemType primaryType, int cardinality)
        {
            return new SequenceType(primaryType, cardinality);
        }

        public ItemType getPrimaryType()
        {
            return primaryType;
        }

        public int getCardinality()
        {
            return cardinality;
        }

        /// <summary>True if both have the same cardinality and mutually subsuming item types.</summary>
        public bool isSameType(SequenceType other, TypeHierarchy th)
        {
            return cardinality == other.cardinality && th.relationship(primaryType, other.primaryType) == Affinity.SAME_TYPE;
        }

        public string toAlphaCode()
        {
            // This stub always throws NotSupportedException, whereas Saxon's SequenceType returns
            // the alphacode string for the type.
            throw new System.NotSupportedException("SequenceType.toAlphaCode: needs the full engine, which this stand-in does not contain");
        }

        public override bool Equals(object obj)
        {
            return obj is SequenceType s && s.cardinality == cardinality && Equals(s.primaryType, primaryType);
        }

        public override int GetHashCode()
        {
            return (primaryType?.GetHashCode() ?? 0) ^ cardinality;
        }

        public override string ToString()
        {
            string occ = cardinality == StaticProperty.ALLOWS_ZERO_OR_ONE ? "?"
                : cardinality == StaticProperty.ALLOWS_ZERO_OR_MORE ? "*"
                : cardinality == StaticProperty.ALLOWS_ONE_OR_MORE ? "+" : "";
            return cardinality == StaticProperty.EMPTY ? "empty-sequence()" : primaryType + occ;
        }
    }
}
