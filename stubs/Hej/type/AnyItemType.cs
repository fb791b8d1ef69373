// Plain stand-in for the core engine's AnyItemType: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>The item type item(), matching every item.</summary>
    public sealed class AnyItemType : ItemType
    {
        private static readonly AnyItemType INSTANCE = new AnyItemType();

        private AnyItemType()
        {
        }

        public static AnyItemType getInstance() => INSTANCE;
        public bool isAtomicType() => false;
        public bool isPlainType() => false;
        public bool matches(Item item, TypeHierarchy th) => true;
        public ItemType getPrimitiveItemType() => this;
        /// <summary>
        /// The engine's item() gives the code Type.ITEM here; this stub throws instead.
        /// </summary>
        public int getPrimitiveType() => throw new System.NotSupportedException("Primitive type code of a non-atomic, non-node item type: needs the full engine, which this stand-in does not contain");
        public UType getUType() => UType.ANY;
        public PlainType getAtomizedItemType() => BuiltInAtomicType.ANY_ATOMIC;
        public double getDefaultPriority() => throw new System.NotSupportedException("Default priority of the item() pattern: needs the full engine, which this stand-in does not contain");
        public string getBasicAlphaCode() => "";
        public string toExportString() => "item()";
        public override string ToString() => "item()";
    }
}
