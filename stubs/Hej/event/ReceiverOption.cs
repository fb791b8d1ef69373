// Plain stand-in for the core engine's ReceiverOption bit flags: only the members that src/ uses.
namespace Saxon.Hej.@event
{
    /// <summary>
    /// Bit flags passed as the "properties" argument of receiver events.
    /// </summary>
    public static class ReceiverOption
    {
        public const int NONE = 0;
        public const int DISABLE_ESCAPING = 1;
        public const int DISABLE_CHARACTER_MAPS = 2;
        public const int DEFAULTED_ATTRIBUTE = 8;
        public const int NILLED_ELEMENT = 0x10;
        public const int IS_ID = 0x800;
        public const int IS_IDREF = 0x1000;
        public const int ALL_NAMESPACES = 0x80000;

        /// <summary>True if all bits of <paramref name="option"/> are set in <paramref name="options"/>.</summary>
        public static bool contains(int options, int option)
        {
            return (options & option) == option;
        }
    }
}
