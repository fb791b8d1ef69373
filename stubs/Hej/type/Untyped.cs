// Plain stand-in for the core engine's Untyped: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>xs:untyped, the type of element nodes that have not been validated.</summary>
    public sealed class Untyped : PermissiveComplexType
    {
        private static readonly Untyped INSTANCE = new Untyped();

        private Untyped()
        {
        }

        public static Untyped getInstance() => INSTANCE;

        public override string getName() => "untyped";
        public override int getFingerprint() => StandardNames.XS_UNTYPED;
        public override SchemaType getBaseType() => AnyType.getInstance();
        public override bool isSameType(SchemaType other) => other is Untyped;
    }
}
