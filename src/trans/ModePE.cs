using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.trans
{
    /// <summary>
    /// The mode (set of template rules) made by the professional configuration. It keeps the
    /// rules as the engine's simple mode does; the enterprise mode (ModeEE) builds on it with
    /// rule optimization and streaming.
    /// </summary>
    public class ModePE : SimpleMode
    {
        public ModePE(StructuredQName modeName) : base(modeName)
        {
        }
    }
}
