// Plain stand-in for the core engine's CopyOptions: bit flags for NodeInfo.copy(). The values follow
// the literal options in src/: 2 for all namespaces (CopyOfFeed), 6 for both (saxon:serialize).
namespace Saxon.Hej.om
{
    public static class CopyOptions
    {
        public const int ALL_NAMESPACES = 2;
        public const int TYPE_ANNOTATIONS = 4;
    }
}
