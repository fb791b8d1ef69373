using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using System.Collections.Generic;

namespace Saxon.Eej.functions.extfn
{
    /**
     * This is a Saxon extension function which returns the number of xsl:message
     * instructions which have been evaluated so far. It takes a QName argument:
     * if the argument is (), it returns the sum of all counters; if the argument
     * is a non-null QName, it returns the value of that specific counter.
     */

    public class MessageCount : SystemFunction
    {
        /// <summary>
        /// Outside XSLT there are no message counters, so the result is always zero.
        /// </summary>
        public override IntegerValue call(XPathContext context, Sequence[] arguments)
        {
            Controller controller = context.getController();
            if (!(controller is XsltController))
            {
                return Int64Value.ZERO;
            }
            IDictionary<StructuredQName, int> counters = ((XsltController)controller).getMessageCounters();
            QNameValue q = (QNameValue)arguments[0].head();
            if (q == null)
            {
                // The total is kept in a long, so the sum cannot overflow even if each counter
                // nears the int range.
                long count = 0;
                foreach (int c in counters.Values)
                {
                    count += c;
                } 
                return new Int64Value(count);
            }
            else
            {
                // A name that has never been counted gives zero.
                return new Int64Value(MapUtils.GetOrDefault(counters, q.getStructuredQName(), 0));
            }
        }
    }
}
