using System.Collections.Generic;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr.instruct;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// A StreamingAdjunct for a UseAttributeSet instruction.
    /// </summary>
    /// <remarks>
    /// Note that a separate optimization rule handles invocations of attribute sets that are not declared to be of streaming type, replacing
    /// calls on streamable attribute sets by invocations of a separate streamable version of the same attribute set.
    /// </remarks>
    public class UseAttributeSetAdjunct : StreamingAdjunct
    {
        /// <summary>
        /// Compute the static posture and sweep
        /// </summary>
        /// <param name="contextInfo">Information about the context item</param>
        /// <param name="reasons">If non-null, this is used to supply a list of reasons why
        /// a PostureAndSweep of FREE_RANGING is the result. Note that this implies that the expression
        /// is not streamable, but it may nevertheless be possible to stream some parts of it (other
        /// subexpressions). FREE_RANGING can be supplied as the reasons argument to obtain feedback</param>
        /// <returns>the posture and sweep</returns>

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            // An attribute set that is not declared streamable can never be streamed through this
            // instruction. The only outcome is the least streamable result.
            UseAttributeSet exp = (UseAttributeSet)getExpression();

            if (!exp.isDeclaredStreamable())
            {
                if (reasons != null)
                {
                    reasons.Add("Attribute set " + exp.getTargetAttributeSetName().getDisplayName() +
                                " is not declared streamable");
                }

                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }

            // An attribute set declared streamable follows the general rules that apply to this
            // instruction's operands.
            return base.computeStreamability(contextInfo, reasons);
        }
        
    }
}
