// Plain stand-in for the core engine's function item wrapping a Callable: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.functions
{
    /// <summary>An anonymous function item of a given arity and type whose calls go to a Callable.</summary>
    public class CallableFunction : Function
    {
        private readonly int arity;
        private readonly Callable callable;
        private readonly FunctionItemType type;

        public CallableFunction(int arity, Callable callable, FunctionItemType type)
        {
            this.arity = arity;
            this.callable = callable;
            this.type = type;
        }

        public Sequence call(XPathContext context, Sequence[] arguments)
        {
            return callable.call(context, arguments);
        }

        public FunctionItemType getFunctionItemType()
        {
            return type;
        }

        public int getArity()
        {
            return arity;
        }

        /// <summary>The annotations of the function (none).</summary>
        public AnnotationList getAnnotations()
        {
            return AnnotationList.EMPTY;
        }

        public string getDescription()
        {
            return "anonymous function of arity " + arity;
        }

        public AtomicSequence atomize()
        {
            throw new XPathException("Cannot atomize a function item", "FOTY0013");
        }

        public bool effectiveBooleanValue()
        {
            throw new XPathException("Effective boolean value is not defined for a function item", "FORG0006");
        }

        public UnicodeString getUnicodeStringValue()
        {
            throw new XPathException("A function item has no string value", "FOTY0014");
        }

        public string getStringValue()
        {
            throw new XPathException("A function item has no string value", "FOTY0014");
        }
    }
}
