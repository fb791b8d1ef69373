// Plain stand-in for the core engine's fn:deep-equal function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.expr.sort;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>fn:deep-equal. Deep comparison of nodes and function items is engine work.</summary>
    public class DeepEqual : CollatingFunctionFree
    {
        /// <summary>Compare two sequences item by item under the given comparer and flags.</summary>
        public static bool deepEqual(SequenceIterator op1, SequenceIterator op2, AtomicComparer comparer, XPathContext context, int flags)
        {
            throw new NotSupportedException("deep-equal comparison: needs the full engine, which this stand-in does not contain");
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:deep-equal(): needs the full engine, which this stand-in does not contain");
        }
    }
}
