using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.type;

namespace Saxon.Eej.functions.registry
{
    /// <summary>
    /// This class defines the functions (or rather, function signatures) in the 
    /// XQuery Update 1.0 function library
    /// </summary>
    public class XQUpdate10FunctionSet : BuiltInFunctionSet
    {

        /// <summary>
        /// A single shared instance is created when the type loads, and getInstance returns it.
        /// </summary>
        public static XQUpdate10FunctionSet THE_INSTANCE = new XQUpdate10FunctionSet();

        public static XQUpdate10FunctionSet getInstance()
        {
            return THE_INSTANCE;
        }

        public XQUpdate10FunctionSet() => init();


        private void init()
        {
            // The XPath 3.1 functions are imported first, so this set holds all of them plus
            // put#2.
            importFunctionSet(XPath31FunctionSet.getInstance());
            // put takes exactly one node and exactly one string, and returns an optional item.
            register("put", 2, typeof(Put), AnyItemType.getInstance(), OPT, LATE)
                    .arg(0, Type.NODE_TYPE, ONE, null)
                    .arg(1, BuiltInAtomicType.STRING, ONE, null);
        }


    }

}
