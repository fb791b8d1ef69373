using System.Collections.Generic;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:call-template. The body of the called template is not analysed, so
    /// the call is streamable only where the context item it passes on is not a streamed node; the
    /// parameters then follow the general rules.
    /// </summary>
    public class CallTemplateAdjunct : StreamingAdjunct
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            Posture context = contextInfo.getContextItemPosture();
            if (context != Posture.GROUNDED && context != Posture.UNSPECIFIED)
            {
                if (reasons != null)
                {
                    reasons.Add("The called template would receive a streamed node as its context item");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            return base.computeStreamability(contextInfo, reasons);
        }
    }
}
