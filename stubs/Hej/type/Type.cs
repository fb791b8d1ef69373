// Plain stand-in for the core engine's Type: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>Node kind codes and static helpers on item types.</summary>
    public static class Type
    {
        public const short NODE = 0;
        public const short ELEMENT = 1;
        public const short ATTRIBUTE = 2;
        public const short TEXT = 3;
        public const short PROCESSING_INSTRUCTION = 7;
        public const short COMMENT = 8;
        public const short DOCUMENT = 9;
        public const short NAMESPACE = 13;

        public static readonly ItemType ITEM_TYPE = AnyItemType.getInstance();
        public static readonly ItemType NODE_TYPE = AnyNodeTest.getInstance();

        /// <summary>A name for the type of an item, for use in messages.</summary>
        public static string displayTypeName(Item item)
        {
            if (item is NodeInfo node)
            {
                switch (node.getNodeKind())
                {
                    case DOCUMENT: return "document-node()";
                    case ELEMENT: return "element(" + node.getDisplayName() + ")";
                    case ATTRIBUTE: return "attribute(" + node.getDisplayName() + ")";
                    case TEXT: return "text()";
                    case COMMENT: return "comment()";
                    case PROCESSING_INSTRUCTION: return "processing-instruction()";
                    case NAMESPACE: return "namespace-node()";
                    default: return "node()";
                }
            }
            if (item is AtomicValue av)
            {
                return av.getItemType().getDisplayName();
            }
            return item.GetType().Name;
        }

        /// <summary>The type of an item: its type label for an atomic value, the kind test for a node, the function type for a function.</summary>
        public static ItemType getItemType(Item item, TypeHierarchy th)
        {
            if (item is AtomicValue av)
            {
                return av.getItemType();
            }
            if (item is NodeInfo node)
            {
                return NodeKindTest.makeNodeKindTest(node.getNodeKind());
            }
            if (item is Function f)
            {
                return f.getFunctionItemType();
            }
            throw new System.NotSupportedException("Type.getItemType of an external object: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>True if the fingerprint is that of a primitive atomic type (xs:integer and xs:untypedAtomic included).</summary>
        public static bool isPrimitiveAtomicType(int fingerprint)
        {
            BuiltInAtomicType t = BuiltInAtomicType.getSchemaType(fingerprint);
            return t != null && (t.isPrimitiveType() || t == BuiltInAtomicType.INTEGER);
        }

        /// <summary>True if the atomic type is the supertype or derived from it by restriction.</summary>
        public static bool isSubType(AtomicType one, AtomicType two)
        {
            for (SchemaType t = one; t != null; t = t.getBaseType())
            {
                if (t.isSameType(two))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The most specific type that both types are subtypes of.</summary>
        public static ItemType getCommonSuperType(ItemType t1, ItemType t2, TypeHierarchy th)
        {
            if (t1 == t2)
            {
                return t1;
            }
            if (t1 is ErrorType)
            {
                return t2;
            }
            if (t2 is ErrorType)
            {
                return t1;
            }
            Affinity r = th.relationship(t1, t2);
            if (r == Affinity.SAME_TYPE || r == Affinity.SUBSUMES)
            {
                return t1;
            }
            if (r == Affinity.SUBSUMED_BY)
            {
                return t2;
            }
            if (t1 is AtomicType a1 && t2 is AtomicType a2)
            {
                for (SchemaType t = a1.getBaseType(); t is AtomicType at; t = t.getBaseType())
                {
                    if (isSubType(a2, at))
                    {
                        return at;
                    }
                }
                return BuiltInAtomicType.ANY_ATOMIC;
            }
            if (t1 is NodeTest && t2 is NodeTest)
            {
                return AnyNodeTest.getInstance();
            }
            return AnyItemType.getInstance();
        }

        /// <summary>True if values of the two atomic types can always be compared (untyped atomic compares with anything).</summary>
        public static bool isGuaranteedComparable(AtomicType t1, AtomicType t2, bool ordered)
        {
            if (t1.Equals(t2))
            {
                return !ordered || t1.isOrdered(false);
            }
            if (t1 == BuiltInAtomicType.UNTYPED_ATOMIC || t2 == BuiltInAtomicType.UNTYPED_ATOMIC)
            {
                return true;
            }
            UType u1 = t1.getUType();
            UType u2 = t2.getUType();
            if (UType.NUMERIC.subsumes(u1) && UType.NUMERIC.subsumes(u2))
            {
                return true;
            }
            if (UType.STRING_LIKE.subsumes(u1) && UType.STRING_LIKE.subsumes(u2))
            {
                return true;
            }
            return t1.getPrimitiveType() == t2.getPrimitiveType() && (!ordered || t1.isOrdered(false));
        }

        /// <summary>True if values of the two atomic types can be compared by a general comparison (untyped atomic compares with anything).</summary>
        public static bool isGenerallyComparable(AtomicType t1, AtomicType t2, bool ordered)
        {
            return isGuaranteedComparable(t1, t2, ordered);
        }
    }
}
