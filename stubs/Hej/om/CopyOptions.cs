// Plain stand-in for the core engine's CopyOptions: bit flags for NodeInfo.copy().
namespace Saxon.Hej.om
{
    public static class CopyOptions
    {
        public const int ALL_NAMESPACES = 1;
        public const int TYPE_ANNOTATIONS = 2;
    }
}
