// Plain stand-in for the constants of the core engine's SchemaType, in the static-class form src/ also uses.
namespace Saxon.Hej.type
{
    public static class SchemaType_Fields
    {
        public const int DERIVATION_RESTRICTION = SchemaType.DERIVATION_RESTRICTION;
        public const int DERIVATION_EXTENSION = SchemaType.DERIVATION_EXTENSION;
        public const int DERIVATION_UNION = SchemaType.DERIVATION_UNION;
        public const int DERIVATION_LIST = SchemaType.DERIVATION_LIST;
    }
}
