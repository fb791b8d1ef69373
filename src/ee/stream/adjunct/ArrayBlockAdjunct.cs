using System.Collections.Generic;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for an array constructor with streamed members: the members are gathered into a new array, which is grounded. The members arrive through the default (buffering) feed.
    /// </summary>
    public class ArrayBlockAdjunct : StreamingAdjunct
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
