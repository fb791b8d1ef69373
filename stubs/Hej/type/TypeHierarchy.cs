// Plain stand-in for the core engine's TypeHierarchy: only the members that src/ uses.
using System;
using Saxon.Ejava.util;
using Saxon.Hej.pattern;
using Saxon.Hej.z;

namespace Saxon.Hej.type
{
    /// <summary>
    /// Answers questions about the relationships between item types and between schema types.
    /// This stand-in works out atomic, schema-type and node-kind relationships; the finer analysis
    /// of node tests with names or content types belongs to the full engine.
    /// </summary>
    public class TypeHierarchy
    {
        protected Configuration config;

        public TypeHierarchy(Configuration config)
        {
            this.config = config;
        }

        public virtual ItemType getGenericFunctionItemType()
        {
            return AnyItemType.getInstance();
        }

        /// <summary>True if every instance of subtype is an instance of supertype.</summary>
        public bool isSubType(ItemType subtype, ItemType supertype)
        {
            Affinity r = relationship(subtype, supertype);
            return r == Affinity.SAME_TYPE || r == Affinity.SUBSUMED_BY;
        }

        /// <summary>How the set of instances of t1 relates to that of t2.</summary>
        public Affinity relationship(ItemType t1, ItemType t2)
        {
            if (t1 == null || t2 == null)
            {
                throw new ArgumentNullException(t1 == null ? nameof(t1) : nameof(t2));
            }
            if (t1.Equals(t2))
            {
                return Affinity.SAME_TYPE;
            }
            if (t2 is AnyItemType)
            {
                return t1 is AnyItemType ? Affinity.SAME_TYPE : Affinity.SUBSUMED_BY;
            }
            if (t1 is AnyItemType)
            {
                return Affinity.SUBSUMES;
            }
            if (t1 is ErrorType)
            {
                return t2 is ErrorType ? Affinity.SAME_TYPE : Affinity.SUBSUMED_BY;
            }
            if (t2 is ErrorType)
            {
                return Affinity.SUBSUMES;
            }
            if (!t1.getUType().overlaps(t2.getUType()))
            {
                return Affinity.DISJOINT;
            }
            if (t1.isPlainType() && t2.isPlainType() && t1 is SchemaType s1 && t2 is SchemaType s2)
            {
                return schemaTypeRelationship(s1, s2);
            }
            if (t1 is NodeTest && t2 is NodeTest)
            {
                bool any1 = t1 is AnyNodeTest || t1.GetType() == typeof(NodeKindTest);
                bool any2 = t2 is AnyNodeTest || t2.GetType() == typeof(NodeKindTest);
                if (any1 && t1.getUType().subsumes(t2.getUType()))
                {
                    return any2 && t2.getUType().subsumes(t1.getUType()) ? Affinity.SAME_TYPE : Affinity.SUBSUMES;
                }
                if (any2 && t2.getUType().subsumes(t1.getUType()))
                {
                    return Affinity.SUBSUMED_BY;
                }
                return computeContentRelationship(t1, t2, Optional<IntSet>.empty(), Optional<IntSet>.empty());
            }
            throw new NotSupportedException("TypeHierarchy.relationship of " + t1 + " and " + t2 + ": needs the full engine, which this stand-in does not contain");
        }

        /// <summary>The relationship of the content types of two node tests (the schema-aware refinement).</summary>
        protected internal virtual Affinity computeContentRelationship(ItemType t1, ItemType t2, Optional<IntSet> on1, Optional<IntSet> on2)
        {
            throw new NotSupportedException("TypeHierarchy.computeContentRelationship: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>How two schema types relate, by following their base types.</summary>
        public Affinity schemaTypeRelationship(SchemaType s1, SchemaType s2)
        {
            if (s1.isSameType(s2))
            {
                return Affinity.SAME_TYPE;
            }
            if (s1 is AnyType || (s1 is AnySimpleType && s2.isSimpleType()))
            {
                return Affinity.SUBSUMES;
            }
            if (s2 is AnyType || (s2 is AnySimpleType && s1.isSimpleType()))
            {
                return Affinity.SUBSUMED_BY;
            }
            for (SchemaType t = s1.getBaseType(); t != null; t = t.getBaseType())
            {
                if (t.isSameType(s2))
                {
                    return Affinity.SUBSUMED_BY;
                }
            }
            for (SchemaType t = s2.getBaseType(); t != null; t = t.getBaseType())
            {
                if (t.isSameType(s1))
                {
                    return Affinity.SUBSUMES;
                }
            }
            if (s1 is AtomicType a1 && s2 is AtomicType a2 && a1.getPrimitiveType() != a2.getPrimitiveType())
            {
                return Affinity.DISJOINT;
            }
            return Affinity.OVERLAPS;
        }

        /// <summary>The type itself if it has a name, otherwise its nearest named base type.</summary>
        public static SchemaType getNearestNamedType(SchemaType type)
        {
            while (type != null && type.getName() == null)
            {
                type = type.getBaseType();
            }
            return type;
        }
    }
}
