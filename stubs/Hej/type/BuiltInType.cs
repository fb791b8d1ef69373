// Plain stand-in for the core engine's BuiltInType: only the members that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>Looks up the built-in schema types (atomic, list, xs:anyType, xs:anySimpleType, xs:untyped, xs:error).</summary>
    public static class BuiltInType
    {
        /// <summary>The built-in type with this fingerprint, or null.</summary>
        public static SchemaType getSchemaType(int fingerprint)
        {
            SchemaType t = BuiltInAtomicType.getSchemaType(fingerprint);
            if (t != null)
            {
                return t;
            }
            t = BuiltInListType.getListType(fingerprint);
            if (t != null)
            {
                return t;
            }
            if (fingerprint == AnyType.getInstance().getFingerprint())
            {
                return AnyType.getInstance();
            }
            if (fingerprint == AnySimpleType.getInstance().getFingerprint())
            {
                return AnySimpleType.getInstance();
            }
            if (fingerprint == Untyped.getInstance().getFingerprint())
            {
                return Untyped.getInstance();
            }
            if (fingerprint == ErrorType.getInstance().getFingerprint())
            {
                return ErrorType.getInstance();
            }
            return null;
        }

        /// <summary>The built-in type with this local name in the XML Schema namespace, or null.</summary>
        public static SchemaType getSchemaTypeByLocalName(string name)
        {
            return getSchemaType(Saxon.Hej.om.StandardNames.getFingerprint(BuiltInAtomicType.XS, name));
        }
    }
}
