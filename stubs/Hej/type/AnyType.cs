// Plain stand-in for the core engine's AnyType: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>xs:anyType, the root of the type hierarchy: any attributes, any content.</summary>
    public sealed class AnyType : PermissiveComplexType
    {
        private static readonly AnyType INSTANCE = new AnyType();

        private AnyType()
        {
        }

        public static AnyType getInstance() => INSTANCE;

        public override string getName() => "anyType";
        public override int getFingerprint() => StandardNames.XS_ANY_TYPE;
        public override SchemaType getBaseType() => null;
        public override bool isSameType(SchemaType other) => other is AnyType;
    }
}
