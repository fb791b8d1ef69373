// Plain stand-in for the core engine's XSLT 3.0 function set (fn: namespace): only the members that src/ uses.


namespace Saxon.Hej.functions.registry
{
    /// <summary>
    /// The XSLT 3.0 function set (fn: namespace). Its functions and their implementing classes belong to the full engine; this stand-in
    /// registers none of them, so lookups in it find nothing.
    /// </summary>
    public class XSLT30FunctionSet : BuiltInFunctionSet
    {
        private static readonly XSLT30FunctionSet THE_INSTANCE = new XSLT30FunctionSet();

        public static XSLT30FunctionSet getInstance()
        {
            return THE_INSTANCE;
        }
    }
}
