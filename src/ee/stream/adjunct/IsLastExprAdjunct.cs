using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.pattern;
using Configuration = Saxon.Hej.Configuration;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// An IsLastExprAdjunct is a StreamingAdjunct representing a call to the last() function
	/// in an XSLT streaming environment
	/// </summary>

	public class IsLastExprAdjunct : StreamingAdjunct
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
            // last() needs the size of the sequence, which is not known while nodes are still
            // streaming. So for any streamed context posture the call is roaming and cannot be
            // streamed. A grounded context gives a motionless result.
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
