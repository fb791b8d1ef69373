// Plain stand-in for the core engine's ComplexType: only the members that src/ uses.
using Saxon.Hej.z;

namespace Saxon.Hej.type
{
    /// <summary>A complex type of a schema.</summary>
    public interface ComplexType : SchemaType
    {
        ComplexVariety getVariety();
        bool isAbstract();
        bool isSimpleContent();
        bool isAllContent();
        SimpleType getSimpleContentType();
        bool isEmptyContent();
        bool isEmptiable();
        bool isMixedContent();
        void gatherAllPermittedDescendants(IntHashSet descendants);
        int getDescendantElementCardinality(int elementFingerprint);
    }
}
