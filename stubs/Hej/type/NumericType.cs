// Plain stand-in for the core engine's NumericType: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>The union type xs:numeric (xs:double | xs:float | xs:decimal).</summary>
    public class NumericType : PlainType, UnionType
    {
        private static readonly NumericType INSTANCE = new NumericType();

        protected NumericType()
        {
        }

        public static NumericType getInstance() => INSTANCE;

        /// <summary>True if every instance of the type is a number.</summary>
        public static bool isNumericType(ItemType type)
        {
            return type is NumericType || (type.isAtomicType() && UType.NUMERIC.subsumes(type.getUType()) && type.getUType() != UType.VOID);
        }

        public StructuredQName getTypeName() => new StructuredQName("xs", BuiltInAtomicType.XS, "numeric");
        public bool isAtomicType() => false;
        public bool isPlainType() => true;
        public bool matches(Item item, TypeHierarchy th) => item is NumericValue;
        public ItemType getPrimitiveItemType() => this;
        public int getPrimitiveType() => BuiltInAtomicType.ANY_ATOMIC.getFingerprint();
        public UType getUType() => UType.NUMERIC;
        public PlainType getAtomizedItemType() => this;
        public double getDefaultPriority() => 0.125;
        public string getBasicAlphaCode() => "A";
        public string toExportString() => "xs:numeric";

        public override string ToString() => "xs:numeric";
    }
}
