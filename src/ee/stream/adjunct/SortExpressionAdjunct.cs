using System.Collections.Generic;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a sort expression: all the items of the streamed input must be read before the first sorted item is known, so the result is grounded. The items arrive through the default (buffering) feed, and are sorted at the end.
    /// </summary>
    public class SortExpressionAdjunct : StreamingAdjunct
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            PostureAndSweep general = base.computeStreamability(contextInfo, reasons);
            if (general.getPosture() == Posture.ROAMING)
            {
                return general;
            }
            return new PostureAndSweep(Posture.GROUNDED, general.getSweep());
        }
    }
}
