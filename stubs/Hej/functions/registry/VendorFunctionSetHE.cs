// Plain stand-in for the core engine's basic vendor extension function set: only the members that src/ uses.
using Saxon.Hej.lib;


namespace Saxon.Hej.functions.registry
{
    /// <summary>
    /// The basic vendor extension function set. Its functions and their implementing classes belong to the full engine; this stand-in
    /// registers none of them, so lookups in it find nothing.
    /// </summary>
    public class VendorFunctionSetHE : BuiltInFunctionSet
    {
        private static readonly VendorFunctionSetHE THE_INSTANCE = new VendorFunctionSetHE();

        public static VendorFunctionSetHE getInstance()
        {
            return THE_INSTANCE;
        }

        public override string getNamespace()
        {
            return NamespaceConstant.SAXON;
        }

        public override string getConventionalPrefix()
        {
            return "saxon";
        }
    }
}
