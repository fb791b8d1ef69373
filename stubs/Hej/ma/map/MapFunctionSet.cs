// Plain stand-in for the core engine's map: function set: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.om;

namespace Saxon.Hej.ma.map
{
    /// <summary>
    /// The map: function set. Its functions and their implementing classes belong to the full engine;
    /// this stand-in registers none of them, so lookups in it find nothing.
    /// </summary>
    public class MapFunctionSet : BuiltInFunctionSet
    {
        private static readonly MapFunctionSet THE_INSTANCE = new MapFunctionSet();

        public static MapFunctionSet getInstance()
        {
            return THE_INSTANCE;
        }

        public override string getNamespace()
        {
            return NamespaceConstant.MAP;
        }

        public override string getConventionalPrefix()
        {
            return "map";
        }

        /// <summary>The function map:entry(key, value), which makes a single-entry map.</summary>
        public class MapEntry : SystemFunction
        {
            public override Sequence call(XPathContext context, Sequence[] arguments)
            {
                DictionaryMap map = new DictionaryMap();
                map.initialPut((Saxon.Hej.value.AtomicValue)arguments[0].head(), arguments[1].materialize());
                return map;
            }
        }
    }
}
