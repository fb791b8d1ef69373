// Plain stand-in for the core engine's ArrayItemType: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.ma.arrays
{
    /// <summary>The type array(T) of arrays whose members are of sequence type T.</summary>
    public class ArrayItemType : FunctionItemType
    {
        /// <summary>array(*): any array.</summary>
        public static readonly ArrayItemType ANY_ARRAY_TYPE = new ArrayItemType(SequenceType.ANY_SEQUENCE);

        private readonly SequenceType memberType;

        public ArrayItemType(SequenceType memberType)
        {
            this.memberType = memberType;
        }
        public bool isAtomicType() => false;
        public bool isPlainType() => false;

        public bool matches(Item item, TypeHierarchy th)
        {
            if (!(item is ArrayItem array))
            {
                return false;
            }
            // The test is by identity, so a separately built array(item()*) type falls through and
            // throws below. Saxon's ArrayItemType checks each member of the array against the
            // member type.
            if (this == ANY_ARRAY_TYPE)
            {
                return true;
            }
            throw new System.NotSupportedException("Matching an array against a member type: needs the full engine, which this stand-in does not contain");
        }

        public ItemType getPrimitiveItemType() => ANY_ARRAY_TYPE;
        /// <summary>
        /// This line and the two getters after the next one throw in this stub. Saxon's
        /// ArrayItemType returns a value from each of them.
        /// </summary>
        public int getPrimitiveType() => throw new System.NotSupportedException("Primitive type code of a non-atomic, non-node item type: needs the full engine, which this stand-in does not contain");
        public UType getUType() => UType.FUNCTION;
        public PlainType getAtomizedItemType() => null;
        public double getDefaultPriority() => throw new System.NotSupportedException("Default priority of an array type pattern: needs the full engine, which this stand-in does not contain");
        public string getBasicAlphaCode() => throw new System.NotSupportedException("Alphacode of an array type: needs the full engine, which this stand-in does not contain");

        /// <summary>An array is a function of one argument (the position) returning the member.</summary>
        public SequenceType[] getArgumentTypes() => new[] { SequenceType.SINGLE_INTEGER };
        public SequenceType getResultType() => memberType;
        public string toExportString() => this == ANY_ARRAY_TYPE ? "array(*)" : "array(" + memberType + ")";
        public override string ToString() => toExportString();
    }
}
