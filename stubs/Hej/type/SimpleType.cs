// Plain stand-in for the core engine's SimpleType: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.str;

namespace Saxon.Hej.type
{
    /// <summary>An atomic, list or union simple type.</summary>
    public interface SimpleType : SchemaType
    {
        bool isListType();
        bool isUnionType();
        bool isBuiltInType();
        SchemaType getBuiltInBaseType();
        bool isNamespaceSensitive();
        int getWhitespaceAction();
        AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules);
        ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules);
    }
}
