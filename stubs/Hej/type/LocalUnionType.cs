// Plain stand-in for the core engine's LocalUnionType: only the members that src/ uses.
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>An anonymous union of atomic types, e.g. union(xs:string, xs:QName).</summary>
    public class LocalUnionType : PlainType, UnionType
    {
        private readonly AtomicType[] memberTypes;

        public LocalUnionType(AtomicType[] memberTypes)
        {
            this.memberTypes = memberTypes;
        }

        public StructuredQName getTypeName() => null;
        public bool isAtomicType() => false;
        public bool isPlainType() => true;
        public bool matches(Item item, TypeHierarchy th) => memberTypes.Any(t => t.matches(item, th));
        public ItemType getPrimitiveItemType() => BuiltInAtomicType.ANY_ATOMIC;
        public int getPrimitiveType() => BuiltInAtomicType.ANY_ATOMIC.getFingerprint();

        public UType getUType()
        {
            UType u = UType.VOID;
            foreach (AtomicType t in memberTypes)
            {
                u = u.union(t.getUType());
            }
            return u;
        }

        public PlainType getAtomizedItemType() => this;

        /// <summary>The product of the members' priorities.</summary>
        public double getDefaultPriority()
        {
            double p = 1;
            foreach (AtomicType t in memberTypes)
            {
                p *= t.getDefaultPriority();
            }
            return p;
        }

        public string getBasicAlphaCode() => "A";
        public string toExportString() => "union(" + string.Join(", ", memberTypes.Select(t => t.getEQName())) + ")";
        public override string ToString() => "union(" + string.Join(", ", memberTypes.Select(t => t.getDisplayName())) + ")";
    }
}
