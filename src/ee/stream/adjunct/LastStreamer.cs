using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.pattern;
using Configuration = Saxon.Hej.Configuration;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// A LastStreamer is an adjunct for a LastExpression in a streamed context.
    /// </summary>

    public class LastStreamer : StreamingAdjunct
	{

        public override Pattern toStreamingPattern(Configuration config) {
            return null;
        }

        /// <summary>
        /// Compute the streamability of the expression
        /// </summary>
        /// @param contextInfo the static context item information
        /// @param reasons    if non-null, is used to append reasons why the result might be ROAMING
        /// @return the streamability analysis of the expression
        public override PostureAndSweep computeStreamability(
                ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            // The same rule as for last(): the sequence size is unknown for a streamed context, so
            // this is roaming unless the context is grounded.
            Posture contextPostureStriding = contextInfo.getContextItemPosture();
            if (contextPostureStriding == Posture.STRIDING ||
                    contextPostureStriding == Posture.CRAWLING ||
                    contextPostureStriding == Posture.ROAMING) {
                if (reasons != null) {
                    reasons.Add("Call to last() is not streamable when processing streamed nodes");
                }

                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            } else {
                return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
            }
        }
    }

}
