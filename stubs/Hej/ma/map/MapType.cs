// Plain stand-in for the core engine's MapType: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.ma.map
{
    /// <summary>The type map(K, V) of maps whose keys are of atomic type K and values of sequence type V.</summary>
    public class MapType : FunctionItemType
    {
        /// <summary>map(*): any map.</summary>
        public static readonly MapType ANY_MAP_TYPE = new MapType(BuiltInAtomicType.ANY_ATOMIC, SequenceType.ANY_SEQUENCE);

        private readonly AtomicType keyType;
        private readonly SequenceType valueType;

        public MapType(AtomicType keyType, SequenceType valueType)
        {
            this.keyType = keyType;
            this.valueType = valueType;
        }
        public bool isAtomicType() => false;
        public bool isPlainType() => false;

        public bool matches(Item item, TypeHierarchy th)
        {
            return item is MapItem m && (this == ANY_MAP_TYPE || m.conforms(keyType, valueType, th));
        }

        public ItemType getPrimitiveItemType() => ANY_MAP_TYPE;
        public int getPrimitiveType() => throw new System.NotSupportedException("Primitive type code of a non-atomic, non-node item type: needs the full engine, which this stand-in does not contain");
        public UType getUType() => UType.FUNCTION;
        public PlainType getAtomizedItemType() => null;
        public double getDefaultPriority() => throw new System.NotSupportedException("Default priority of a map type pattern: needs the full engine, which this stand-in does not contain");
        public string getBasicAlphaCode() => throw new System.NotSupportedException("Alphacode of a map type: needs the full engine, which this stand-in does not contain");

        /// <summary>A map is a function of one argument (the key) returning the value, or empty.</summary>
        public SequenceType[] getArgumentTypes() => new[] { SequenceType.makeSequenceType(keyType, Saxon.Hej.expr.StaticProperty.EXACTLY_ONE) };

        public SequenceType getResultType()
        {
            return SequenceType.makeSequenceType(valueType.getPrimaryType(), valueType.getCardinality() | Saxon.Hej.expr.StaticProperty.ALLOWS_ZERO);
        }

        public string toExportString()
        {
            return this == ANY_MAP_TYPE ? "map(*)" : "map(" + keyType.getDisplayName() + ", " + valueType + ")";
        }

        public override string ToString() => toExportString();
    }
}
