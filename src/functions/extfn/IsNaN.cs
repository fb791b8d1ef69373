/*
 * Returns true when the first item of the argument, an atomic value, is NaN, and false for any
 * other atomic value.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{

    public class IsNaN : SystemFunction
    {

        public override BooleanValue call(XPathContext context, Sequence[] arguments)
        {
            AtomicValue v = (AtomicValue)arguments[0].head();
            return BooleanValue.get(v.isNaN());

        }

    }
}
