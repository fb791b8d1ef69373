// Plain stand-in for the core engine's ExtensionFunctionCall: only the members that src/ calls.

namespace Saxon.Hej.lib
{
    /// <summary>
    /// A call of an integrated extension function, as written by users of the engine;
    /// subclasses supply the implementation.
    /// </summary>
    public abstract class ExtensionFunctionCall
    {
        /// <summary>
        /// An object that evaluates the call in streaming mode, or null (the default) if the
        /// function offers none.
        /// </summary>
        public virtual object getStreamingImplementation()
        {
            return null;
        }
    }
}
