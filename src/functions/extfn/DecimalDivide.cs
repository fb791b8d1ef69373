using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Singulink.Numerics;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// This class implements DecimalDivide
    /// </summary>
    public class DecimalDivide : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NumericValue va = (NumericValue)arguments[0].head();
            NumericValue vb = (NumericValue)arguments[1].head();
            // If either operand is empty the result is the empty sequence, and the scale argument
            // is never read.
            if (va == null || vb == null)
            {
                return EmptySequence.getInstance();
            }
            // The scale is taken from an integer argument and narrowed from long to int.
            int scale = (int)((IntegerValue)(arguments[2].head())).longValue();

            return divide(va, vb, scale);
        }

        /// <summary>
        /// Implementation of division operator, with scale.
        /// </summary>
        /// <param name="d1">first operand</param>
        /// <param name="d2">second operand</param>
        /// <param name="scale">scale</param>
        /// <returns>Quotient, truncated to the given scale.</returns>       

        private NumericValue divide(NumericValue d1, NumericValue d2, int scale)
        {
            // The division is done to the requested scale (at least 0 decimal places), truncated
            // toward zero. For example, 2 div 3 with scale 2 gives 0.66.
            var quotient = BigDecimal.Divide(d1.getDecimalValue(),
                d2.getDecimalValue(),
                scale >= 0 ? scale : 0,
                RoundingMode.ToZero);

            return new BigDecimalValue(quotient).round(scale);
        }
    }        
}
