/*
 * Returns the items of the first sequence picked out by a sequence of integer subscripts. Positive
 * subscripts count from the start, and negative ones from the end. When the subscripts are a
 * simple ascending range with step 1 and a positive start, a lazy subsequence of the input is
 * returned without materializing it. Otherwise the input is materialized and each subscript is
 * looked up in turn.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Eej.functions.extfn
{
    public class Slice : SystemFunction
    {

        /**
         * Evaluate the expression in a given context.
         *
         * @param arguments the values of the arguments, supplied as SequenceIterators
         * @return the result of the evaluation, in the form of a SequenceIterator
         */

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            if (arguments[1] is IntegerRange) {
                IntegerRange range = (IntegerRange)arguments[1];
                // The fast path needs step 1 and both ends within int range, so the casts below
                // cannot overflow.
                if (range.getStep() == 1 &&
                    (Math.Abs(range.getStart()) < Int32.MaxValue) &&
                    (Math.Abs(range.getEnd()) < Int32.MaxValue)) {
                    int intStart = (int) range.getStart();
                    // A range starting at zero or below may involve negative subscripts, so it
                    // takes the general path.
                    if (intStart > 0) {
                        return new LazySequence(
                            SubsequenceIterator.make(
                                                     arguments[0].iterate(),
                                                     intStart,
                                                     (int)(range.getEnd())));
                    }
                }
            }
            List<Item> result = new List<Item>();
            GroundedValue input = arguments[0].materialize();
            int inputLength = input.getLength();
            SequenceIterator subscripts = arguments[1].iterate();
            Item next;
            // Results follow the order of the subscripts, and a repeated subscript yields the item
            // again.
            while ((next = subscripts.next()) != null) {
                IntegerValue iv = (IntegerValue) next;
                int sign = iv.signum();
                // A subscript of zero selects nothing.
                if (sign != 0) {
                    IntegerValue vabs = (IntegerValue) iv.abs();
                    int subscript = vabs.asSubscript();
                    // Subscripts beyond the input length are dropped. For input (a, b, c) with
                    // subscripts (1, -1, 4, 0), the result is (a, c).
                    if (subscript >= 0 && subscript <= inputLength) {
                        if (sign < 0) {
                            // A negative subscript -n maps to index length - n, so -1 gives the
                            // last item: for length 3, index 2.
                            result.Add(input.itemAt(inputLength - subscript));
                        } else {
                            // Positive subscripts are 1-based, so 1 maps to index 0.
                            result.Add(input.itemAt(subscript - 1));
                        }
                    }
                }

            }


            return SequenceExtent.makeSequenceExtent(result);
        }
    }
}
