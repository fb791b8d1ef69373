using Saxon.Hej;
using Saxon.Hej.trans;
using Saxon.Eej.xsltextn.instruct;

namespace Saxon.Eej.trans
{
    /// <summary>
    /// The loader of compiled stylesheet packages for the professional configuration. Besides
    /// the engine's elements it rebuilds the extension instructions that the professional layer
    /// exports: "deepUpdate" (saxon:deep-update, from its root, select and action children) and
    /// "do" (saxon:do, from its single child).
    /// </summary>
    public class PackageLoaderPE : PackageLoaderHE
    {
        static PackageLoaderPE()
        {
            eMap["deepUpdate"] = (loader, element) => new DeepUpdate(
                loader.getExpressionWithRole(element, "root"),
                loader.getExpressionWithRole(element, "select"),
                loader.getExpressionWithRole(element, "action"));
            eMap["do"] = (loader, element) => new DoInstr(loader.getFirstChildExpression(element));
        }

        public PackageLoaderPE(Configuration config) : base(config)
        {
        }
    }
}
