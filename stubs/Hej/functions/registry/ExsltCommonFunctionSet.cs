// Plain stand-in for the core engine's EXSLT common function set: only the members that src/ uses.
using Saxon.Hej.lib;


namespace Saxon.Hej.functions.registry
{
    /// <summary>
    /// The EXSLT common function set. Its functions and their implementing classes belong to the full engine; this stand-in
    /// registers none of them, so lookups in it find nothing.
    /// </summary>
    public class ExsltCommonFunctionSet : BuiltInFunctionSet
    {
        private static readonly ExsltCommonFunctionSet THE_INSTANCE = new ExsltCommonFunctionSet();

        public static ExsltCommonFunctionSet getInstance()
        {
            return THE_INSTANCE;
        }

        public override string getNamespace()
        {
            return NamespaceConstant.EXSLT_COMMON;
        }

        public override string getConventionalPrefix()
        {
            return "exsl";
        }
    }
}
