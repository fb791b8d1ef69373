// Plain stand-in for the core engine's XPath 3.1 core function set (fn: namespace): only the members that src/ uses.


namespace Saxon.Hej.functions.registry
{
    /// <summary>
    /// The XPath 3.1 core function set (fn: namespace). Its functions and their implementing classes belong to the full engine; this stand-in
    /// registers none of them, so lookups in it find nothing.
    /// </summary>
    public class XPath31FunctionSet : BuiltInFunctionSet
    {
        private static readonly XPath31FunctionSet THE_INSTANCE = new XPath31FunctionSet();

        public static XPath31FunctionSet getInstance()
        {
            return THE_INSTANCE;
        }
    }
}
