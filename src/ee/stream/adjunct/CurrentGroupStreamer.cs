/*
 * Decides the streamability of a current-group() call from the select expression of its
 * controlling xsl:for-each-group. For streaming, the call is matched by a current-group pattern.
 */
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.om;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
	/// Streaming support for xsl:current-group()
	/// </summary>
	public class CurrentGroupStreamer : StreamingAdjunct
    {

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            CurrentGroupCall fn = (CurrentGroupCall)getExpression();
            ForEachGroup instruction = fn.getControllingInstruction();
            // With no controlling xsl:for-each-group, the call is ruled roaming and free-ranging.
            // A reason is recorded only when a reasons list is supplied.
            if (instruction == null)
            {
                if (reasons != null)
                {
                    reasons.Add("The current-group() function has no containing " +
                        "xsl:for-each-group instruction");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }

            // The group follows the for-each-group select expression. A grounded selection makes
            // current-group() grounded and motionless. A non-grounded one passes its posture and
            // sweep through unchanged, unless the call sits in a higher-order operand; there
            // repeated evaluation forces roaming and free-ranging.
            var count = Streamability.getStreamability(instruction.getSelectExpression(), contextInfo, reasons);
            if (!(count.getPosture() == Posture.GROUNDED))
            {
                if (fn.isInHigherOrderOperand())
                {
                    if (reasons != null)
                    {
                        reasons.Add("The current-group() function is evaluated repeatedly");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
                // current-group() can't be evaluated until the
                // select expression of the for-each-group has been evaluated,
                // so we might as well say we need a grounded selection to
                // achieve consumable status

                return count;
            }
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }


        public override Saxon.Hej.pattern.Pattern toStreamingPattern(Saxon.Hej.Configuration config)
        {
            return CurrentGroupPattern.getInstance();
        }
    }
}
