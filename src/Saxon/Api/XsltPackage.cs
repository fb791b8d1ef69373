using Saxon.Hej.style;

namespace Saxon.Api
{
    /// <summary>
    /// A compiled library package, wrapping the engine's package: it can be imported by other
    /// compilations of the same processor, or linked into an executable.
    /// </summary>
    public class XsltPackage
    {
        private readonly Processor processor;
        private readonly Saxon.Hej.s9api.XsltPackage package;

        public XsltPackage(Processor processor, Saxon.Hej.s9api.XsltPackage package)
        {
            this.processor = processor;
            this.package = package;
        }

        /// <summary>The processor that compiled the package.</summary>
        public Processor Processor => processor;

        /// <summary>The name of the package.</summary>
        public string PackageName => package.getUnderlyingPreparedPackage().getPackageName();

        /// <summary>The version of the package.</summary>
        public string Version => package.getUnderlyingPreparedPackage().getPackageVersion();

        /// <summary>The engine's compiled package.</summary>
        public StylesheetPackage getUnderlyingPreparedPackage()
        {
            return package.getUnderlyingPreparedPackage();
        }

        /// <summary>Link the package into an executable stylesheet.</summary>
        public XsltExecutable Link()
        {
            return new XsltExecutable(package.link()) { InternalProcessor = processor };
        }
    }
}
