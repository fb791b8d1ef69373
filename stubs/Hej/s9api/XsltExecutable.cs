// Plain stand-in for the core engine's s9api XsltExecutable: only the members that src/ calls.

namespace Saxon.Hej.s9api
{
    /// <summary>A compiled stylesheet; only the full engine can make one.</summary>
    public class XsltExecutable
    {
        private readonly Processor processor;
        private readonly PreparedStylesheet preparedStylesheet;

        public XsltTransformer load()
        {
            return new XsltTransformer(processor, preparedStylesheet.newController());
        }
    }
}
