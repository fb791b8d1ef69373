using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
	/// Streaming support for ContextItemExpr. This allows a "." expression to be used
	/// by a striding or crawling path expression, returning the context item. (Without
	/// this adjunct, the expression would be accepted only by a climbing path expression,
	/// which would then have to switch to roaming or free-ranging mode.)
	/// </summary>
	public class ContextItemExprAdjunct : StreamingAdjunct
    {

        public override Saxon.Hej.pattern.Pattern toStreamingPattern(Saxon.Hej.Configuration config)
        {
            return AnchorPattern.getInstance();
        }

        /**
         * Compute the properties of the context item.
         *
         * @param contextInfo    properties of the context item
         * @param reasons        If non-null, this method may supply reasons why the expression is not grounded,
         *                       more specifically, why it uses free-ranging motion rather than motionless.
         *                       Each such set starts empty, and the explanation delivered is expected to explain
         *                       why the property had the value it did. Multiple reasons may be added by a composite
         *                       expression in the case where it is dependent on the properties of several subexpressions,
         *                       no one of which is solely responsible for the outcome: for example the expression
         *                       gather-nodes(x, string(y), string(z)) which is only grounded if at least one of x, y, and z
         *                       is grounded. If all subexpressions are free-ranging, we should supply the reasons they
         *                       are not grounded. If some are merely crawling, supply the reasons why they are not
         *                       striding.
         */

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            // A context item that can never be a node needs no streamed input, so it is grounded
            // and motionless.
            if (!contextInfo.getItemType().getUType().overlaps(UType.ANY_NODE))
            {
                return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
            }
            // A node context item keeps its own posture; reading "." does not move through the
            // stream.
            return new PostureAndSweep(contextInfo.getContextItemPosture(), Sweep.MOTIONLESS);

        }
    }
}
