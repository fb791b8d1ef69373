// Plain stand-in for the core engine's fn:format-number function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Ejava.lang;
using Singulink.Numerics;

namespace Saxon.Hej.functions
{
    /// <summary>fn:format-number. Analysing a picture string and formatting numbers by it is engine work.</summary>
    public class FormatNumber : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:format-number(): needs the full engine, which this stand-in does not contain");
        }

        /// <summary>One sub-picture (positive or negative) of a format-number picture, with the sizes it asks for.</summary>
        public class SubPicture
        {
            protected int minWholePartSize = 0;
            protected int minFractionPartSize = 0;
            protected int maxFractionPartSize = 0;
            protected int minExponentSize = 0;
            protected int scalingFactor = 0;

            public SubPicture(int[] pic, DecimalSymbols dfs)
            {
                throw new NotSupportedException("format-number picture analysis: needs the full engine, which this stand-in does not contain");
            }

            /// <summary>Append the decimal value to the buffer as the picture asks.</summary>
            protected virtual void formatDecimal(BigDecimal dval, StringBuilder fsb)
            {
                throw new NotSupportedException("format-number decimal formatting: needs the full engine, which this stand-in does not contain");
            }
        }
    }
}
