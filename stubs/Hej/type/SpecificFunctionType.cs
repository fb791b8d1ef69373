// Plain stand-in for the core engine's SpecificFunctionType: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>A function type with given argument and result types, e.g. function(xs:string) as item()*.</summary>
    public sealed class SpecificFunctionType : FunctionItemType
    {
        /// <summary>The type of the functions that give the properties of a schema component: one string argument, any result.</summary>
        public static readonly SpecificFunctionType COMPONENT_FUNCTION_TYPE =
            new SpecificFunctionType(new[] { Saxon.Hej.value.SequenceType.SINGLE_STRING }, Saxon.Hej.value.SequenceType.ANY_SEQUENCE);

        private readonly Saxon.Hej.value.SequenceType[] argumentTypes;
        private readonly Saxon.Hej.value.SequenceType resultType;

        public SpecificFunctionType(Saxon.Hej.value.SequenceType[] argumentTypes, Saxon.Hej.value.SequenceType resultType)
        {
            this.argumentTypes = argumentTypes;
            this.resultType = resultType;
        }
        public bool isAtomicType() => false;
        public bool isPlainType() => false;
        /// <summary>
        /// In this stub, matching any item throws, unlike Saxon, which checks whether the item is a
        /// function whose signature fits this type.
        /// </summary>
        public bool matches(Item item, TypeHierarchy th) => throw new System.NotSupportedException("Matching a function item against a function signature: needs the full engine, which this stand-in does not contain");
        public ItemType getPrimitiveItemType() => this;
        public int getPrimitiveType() => throw new System.NotSupportedException("Primitive type code of a non-atomic, non-node item type: needs the full engine, which this stand-in does not contain");
        public UType getUType() => UType.FUNCTION;
        public PlainType getAtomizedItemType() => null;
        public double getDefaultPriority() => throw new System.NotSupportedException("Default priority of a function type pattern: needs the full engine, which this stand-in does not contain");
        /// <summary>
        /// This stub throws, where Saxon returns an alphacode beginning with "F" for function
        /// types.
        /// </summary>
        public string getBasicAlphaCode() => throw new System.NotSupportedException("Alphacode of a function type: needs the full engine, which this stand-in does not contain");
        public Saxon.Hej.value.SequenceType[] getArgumentTypes() => argumentTypes;
        public Saxon.Hej.value.SequenceType getResultType() => resultType;
        public string toExportString() => "function(" + string.Join<Saxon.Hej.value.SequenceType>(", ", argumentTypes) + ") as " + resultType;
        public override string ToString() => toExportString();
    }
}
