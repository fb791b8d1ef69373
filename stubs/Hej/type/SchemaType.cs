// Plain stand-in for the core engine's SchemaType: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>A simple or complex type of a schema (built-in or user-defined).</summary>
    public interface SchemaType : SchemaComponent
    {
        // Single-bit flags, so that sets of derivation methods combine in one int (final/block).
        public const int DERIVATION_RESTRICTION = 1;
        public const int DERIVATION_EXTENSION = 2;
        public const int DERIVATION_UNION = 4;
        public const int DERIVATION_LIST = 8;
        public const int DERIVE_BY_SUBSTITUTION = 16;
        public const int DERIVATION_SUBSTITUTION = 16;

        string getName();
        string getTargetNamespace();
        int getFingerprint();
        string getDisplayName();
        StructuredQName getStructuredQName();
        string getEQName();
        string getDescription();
        bool isAnonymousType();
        /// <summary>The derivation methods (DERIVATION_* flags) that the "final" property forbids.</summary>
        int getFinalProhibitions();
        bool isComplexType();
        bool isSimpleType();
        bool isAtomicType();
        bool isIdType();
        bool isIdRefType();
        int getBlock();
        SchemaType getBaseType();
        int getDerivationMethod();
        bool allowsDerivation(int derivation);
        void checkTypeDerivationIsOK(SchemaType @base, int block);
        bool isSameType(SchemaType other);
        AtomicSequence atomize(NodeInfo node);
    }
}
