// Plain stand-in for the core engine's StaticProperty constants: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>
    /// Stand-in for the bit flags of an expression's static properties: dependencies (low bits),
    /// cardinality (bits 13-15) and special properties (bits 16 and up).
    /// </summary>
    public static class StaticProperty
    {
        public const int DEPENDS_ON_CONTEXT_ITEM = 1 << 1;
        public const int DEPENDS_ON_POSITION = 1 << 2;
        public const int DEPENDS_ON_LAST = 1 << 3;
        public const int DEPENDS_ON_CONTEXT_DOCUMENT = 1 << 4;
        public const int DEPENDS_ON_LOCAL_VARIABLES = 1 << 7;
        public const int DEPENDS_ON_ASSIGNABLE_GLOBALS = 1 << 9;
        public const int DEPENDS_ON_RUNTIME_ENVIRONMENT = 1 << 10;
        public const int DEPENDS_ON_STATIC_CONTEXT = 1 << 11;
        public const int DEPENDS_ON_FOCUS = DEPENDS_ON_CONTEXT_ITEM | DEPENDS_ON_POSITION | DEPENDS_ON_LAST | DEPENDS_ON_CONTEXT_DOCUMENT;
        public const int DEPENDENCY_MASK = (1 << 12) - 1;

        public const int ALLOWS_ZERO = 1 << 13;
        public const int ALLOWS_ONE = 1 << 14;
        public const int ALLOWS_MANY = 1 << 15;
        public const int CARDINALITY_MASK = ALLOWS_ZERO | ALLOWS_ONE | ALLOWS_MANY;
        public const int ALLOWS_ONE_OR_MORE = ALLOWS_ONE | ALLOWS_MANY;
        public const int ALLOWS_ZERO_OR_MORE = ALLOWS_ZERO | ALLOWS_ONE | ALLOWS_MANY;
        public const int ALLOWS_ZERO_OR_ONE = ALLOWS_ZERO | ALLOWS_ONE;
        public const int EXACTLY_ONE = ALLOWS_ONE;
        public const int EMPTY = ALLOWS_ZERO;
        public const int ORDERED_NODESET = 1 << 17;
        public const int SUBTREE_NODESET = 1 << 20;
        public const int NO_NODES_NEWLY_CREATED = 1 << 23;
        public const int SINGLE_DOCUMENT_NODESET = 1 << 24;
        public const int HAS_SIDE_EFFECTS = 1 << 25;
        public const int NOT_UNTYPED_ATOMIC = 1 << 26;
        public const int SPECIAL_PROPERTY_MASK = ~(DEPENDENCY_MASK | CARDINALITY_MASK);
    }
}
