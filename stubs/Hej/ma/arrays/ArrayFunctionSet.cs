// Plain stand-in for the core engine's array: function set: only the members that src/ uses.
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;

namespace Saxon.Hej.ma.arrays
{
    /// <summary>
    /// The array: function set. Its functions and their implementing classes belong to the full engine;
    /// this stand-in registers none of them, so lookups in it find nothing.
    /// </summary>
    public class ArrayFunctionSet : BuiltInFunctionSet
    {
        private static readonly ArrayFunctionSet THE_INSTANCE = new ArrayFunctionSet();

        public static ArrayFunctionSet getInstance()
        {
            return THE_INSTANCE;
        }

        public override string getNamespace()
        {
            return NamespaceConstant.ARRAY;
        }

        public override string getConventionalPrefix()
        {
            return "array";
        }
    }
}
