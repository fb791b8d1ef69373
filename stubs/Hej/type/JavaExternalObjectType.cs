// Plain stand-in for the core engine's JavaExternalObjectType: only the members that src/ uses.
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>The item type of external objects wrapping instances of one .NET class.</summary>
    public class JavaExternalObjectType : ItemType
    {
        private readonly System.Type javaClass;

        public JavaExternalObjectType(System.Type javaClass)
        {
            this.javaClass = javaClass;
        }

        /// <summary>The name of the external object type for a .NET class name (in the external-type namespace).</summary>
        public static StructuredQName classNameToQName(string className)
        {
            return new StructuredQName("", NamespaceConstant.SAXON_JAVA_TYPE, className);
        }
        public bool isAtomicType() => false;
        public bool isPlainType() => false;

        public bool matches(Item item, TypeHierarchy th)
        {
            return item is AnyExternalObject e && javaClass.IsInstanceOfType(e.getWrappedObject());
        }

        public ItemType getPrimitiveItemType() => this;
        public int getPrimitiveType() => throw new System.NotSupportedException("Primitive type code of a non-atomic, non-node item type: needs the full engine, which this stand-in does not contain");
        public UType getUType() => UType.EXTENSION;
        public PlainType getAtomizedItemType() => BuiltInAtomicType.STRING;
        public double getDefaultPriority() => throw new System.NotSupportedException("Default priority of an external object type pattern: needs the full engine, which this stand-in does not contain");
        public string getBasicAlphaCode() => throw new System.NotSupportedException("Alphacode of an external object type: needs the full engine, which this stand-in does not contain");
        public string toExportString() => classNameToQName(javaClass.Name).getEQName();
        public override string ToString() => javaClass.FullName;
    }
}
