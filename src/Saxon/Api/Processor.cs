using Saxon.Hej;

namespace Saxon.Api
{
    /// <summary>
    /// The processor of the .NET API: it wraps the engine's processor and gives access to it and
    /// to its configuration; it is the factory of XSLT compilers.
    /// </summary>
    public class Processor
    {
        private readonly Saxon.Hej.s9api.Processor processor;

        /// <summary>Wrap the engine's processor.</summary>
        public Processor(Saxon.Hej.s9api.Processor processor)
        {
            this.processor = processor;
        }

        /// <summary>The engine's processor.</summary>
        public Saxon.Hej.s9api.Processor JProcessor => processor;

        /// <summary>The engine's configuration.</summary>
        public Configuration Implementation => processor.getUnderlyingConfiguration();

        /// <summary>Make a compiler of XSLT stylesheets for this processor.</summary>
        public XsltCompiler NewXsltCompiler()
        {
            return new XsltCompiler(this);
        }
    }
}
