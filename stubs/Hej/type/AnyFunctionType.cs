// Plain stand-in for the core engine's AnyFunctionType: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>The item type function(*), matching every function item (maps and arrays included).</summary>
    public sealed class AnyFunctionType : FunctionItemType
    {
        private static readonly AnyFunctionType INSTANCE = new AnyFunctionType();

        private AnyFunctionType()
        {
        }

        public static AnyFunctionType getInstance() => INSTANCE;
        public bool isAtomicType() => false;
        public bool isPlainType() => false;
        public bool matches(Item item, TypeHierarchy th) => item is Function;
        public ItemType getPrimitiveItemType() => this;
        public int getPrimitiveType() => throw new System.NotSupportedException("Primitive type code of a non-atomic, non-node item type: needs the full engine, which this stand-in does not contain");
        public UType getUType() => UType.FUNCTION;
        public PlainType getAtomizedItemType() => null;
        public double getDefaultPriority() => throw new System.NotSupportedException("Default priority of a function type pattern: needs the full engine, which this stand-in does not contain");
        /// <summary>
        /// The engine's function(*) gives the alphacode "F" here; this stub throws instead.
        /// </summary>
        public string getBasicAlphaCode() => throw new System.NotSupportedException("Alphacode of a function type: needs the full engine, which this stand-in does not contain");
        public Saxon.Hej.value.SequenceType[] getArgumentTypes() => null;
        public Saxon.Hej.value.SequenceType getResultType() => Saxon.Hej.value.SequenceType.ANY_SEQUENCE;
        public string toExportString() => "function(*)";
        public override string ToString() => toExportString();
    }
}
