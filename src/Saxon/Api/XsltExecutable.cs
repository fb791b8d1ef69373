namespace Saxon.Api
{
    /// <summary>
    /// A compiled stylesheet, wrapping the engine's executable; it can be loaded any number of
    /// times to make transformers.
    /// </summary>
    public class XsltExecutable
    {
        private readonly Saxon.Hej.s9api.XsltExecutable executable;

        /// <summary>Wrap the engine's compiled stylesheet.</summary>
        public XsltExecutable(Saxon.Hej.s9api.XsltExecutable executable)
        {
            this.executable = executable;
        }

        /// <summary>The processor that compiled the stylesheet.</summary>
        internal Processor InternalProcessor { get; set; }

        /// <summary>Make a transformer that runs this stylesheet.</summary>
        public XsltTransformer Load()
        {
            return new XsltTransformer(executable.load());
        }
    }
}
