// Plain stand-in for the core engine's XPath 2.0 core function set (fn: namespace): only the members that src/ uses.


namespace Saxon.Hej.functions.registry
{
    /// <summary>
    /// The XPath 2.0 core function set (fn: namespace). Its functions and their implementing classes belong to the full engine; this stand-in
    /// registers none of them, so lookups in it find nothing.
    /// </summary>
    public class XPath20FunctionSet : BuiltInFunctionSet
    {
        private static readonly XPath20FunctionSet THE_INSTANCE = new XPath20FunctionSet();

        public static XPath20FunctionSet getInstance()
        {
            return THE_INSTANCE;
        }
    }
}
