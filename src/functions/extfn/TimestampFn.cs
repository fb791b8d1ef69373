/*
 * Returns the current date and time as an xs:dateTime value on every call.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class TimestampFn : SystemFunction
    {
        public override DateTimeValue call(XPathContext context, Sequence[] arguments) {
            return DateTimeValue.now();
        }
    }
}
