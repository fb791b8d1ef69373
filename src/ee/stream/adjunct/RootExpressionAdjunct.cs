using System.Collections.Generic;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for the root expression "/": the root of a streamed context node is its
    /// document node, which is still open when the context node is read, so the result is climbing and
    /// no input is consumed. With a grounded context the result is grounded.
    /// </summary>
    public class RootExpressionAdjunct : StreamingAdjunct
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            return rootOf(contextInfo.getContextItemPosture(), Sweep.MOTIONLESS, reasons);
        }

        /// <summary>The posture and sweep of the roots of nodes having the given posture and sweep.</summary>
        internal static PostureAndSweep rootOf(Posture posture, Sweep sweep, IList<string> reasons)
        {
            switch (posture)
            {
                case Posture.GROUNDED:
                    return new PostureAndSweep(Posture.GROUNDED, sweep);
                case Posture.ROAMING:
                    if (reasons != null)
                    {
                        reasons.Add("The root of a roaming node is not streamable");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                default:
                    return new PostureAndSweep(Posture.CLIMBING, sweep);
            }
        }
    }
}
