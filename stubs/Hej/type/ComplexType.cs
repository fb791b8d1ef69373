// Plain stand-in for the core engine's ComplexType: only the members that src/ uses.
using Saxon.Hej.z;

namespace Saxon.Hej.type
{
    /// <summary>A complex type of a schema.</summary>
    public interface ComplexType : SchemaType
    {
        ComplexVariety getVariety();
        bool isAbstract();
        bool isComplexContent();
        bool isSimpleContent();
        bool isAllContent();
        SimpleType getSimpleContentType();
        bool isRestricted();
        bool isEmptyContent();
        bool isEmptiable();
        bool isMixedContent();
        SchemaType getElementParticleType(int elementName, bool considerExtensions);
        int getElementParticleCardinality(int elementName, bool considerExtensions);
        bool allowsAttributes();
        void gatherAllPermittedChildren(IntHashSet children, bool ignoreWildcards);
        void gatherAllPermittedDescendants(IntHashSet descendants);
        SchemaType getDescendantElementType(int elementName);
        int getDescendantElementCardinality(int elementFingerprint);
        bool containsElementWildcard();
    }
}
