// Plain stand-in for the core engine's math: function set: only the members that src/ uses.
using Saxon.Hej.lib;
using Saxon.Hej.functions.registry;

namespace Saxon.Hej.functions
{
    /// <summary>
    /// The math: function set. Its functions and their implementing classes belong to the full engine; this stand-in
    /// registers none of them, so lookups in it find nothing.
    /// </summary>
    public class MathFunctionSet : BuiltInFunctionSet
    {
        private static readonly MathFunctionSet THE_INSTANCE = new MathFunctionSet();

        public static MathFunctionSet getInstance()
        {
            return THE_INSTANCE;
        }

        public override string getNamespace()
        {
            return NamespaceConstant.MATH;
        }

        public override string getConventionalPrefix()
        {
            return "math";
        }
    }
}
