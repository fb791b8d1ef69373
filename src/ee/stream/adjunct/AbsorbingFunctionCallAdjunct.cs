using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a call on a user-defined function declared streamability="absorbing": the
    /// function reads the whole of the nodes in its first argument, so the result is grounded, and
    /// the first argument must be striding (or grounded); the other arguments must be grounded and
    /// motionless. The argument is read through the default (buffering) feed.
    /// </summary>
    public class AbsorbingFunctionCallAdjunct : StreamingAdjunct
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            UserFunctionCall call = (UserFunctionCall)getExpression();
            PostureAndSweep arg0 = Streamability.getStreamability(call.getArg(0), contextInfo, reasons);
            for (int i = 1; i < call.getArity(); i++)
            {
                if (!PostureAndSweep.GROUNDED_AND_MOTIONLESS.Equals(Streamability.getStreamability(call.getArg(i), contextInfo, reasons)))
                {
                    if (reasons != null)
                    {
                        reasons.Add("The arguments after the first in a call on an absorbing function must be grounded and motionless");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            switch (arg0.getPosture())
            {
                case Posture.GROUNDED:
                    return arg0;
                case Posture.STRIDING:
                    return new PostureAndSweep(Posture.GROUNDED, Sweep.CONSUMING);
                default:
                    if (reasons != null)
                    {
                        reasons.Add("The first argument of a call on an absorbing function must be striding or grounded");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
        }
    }
}
