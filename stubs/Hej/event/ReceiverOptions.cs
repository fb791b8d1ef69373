// Plain stand-in for the core engine's older name of the receiver option flags: only the members that src/ uses.
namespace Saxon.Hej.@event
{
    /// <summary>Same bit values as <see cref="ReceiverOption"/>, under the name some callers use.</summary>
    public static class ReceiverOptions
    {
        public const int IS_ID = ReceiverOption.IS_ID;
        public const int IS_IDREF = ReceiverOption.IS_IDREF;
        public const int ALL_NAMESPACES = ReceiverOption.ALL_NAMESPACES;
    }
}
