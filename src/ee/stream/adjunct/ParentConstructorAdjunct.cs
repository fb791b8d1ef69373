using System.Collections.Generic;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Base of the adjuncts for instructions that construct a document or element node, and of the
    /// others whose result is newly built from content read whole (simple nodes, arrays, sorted
    /// sequences, secondary results). Whatever the content reads from the stream, the result is
    /// grounded: the posture is grounded and the sweep is that of the content.
    /// </summary>
    public abstract class ParentConstructorAdjunct : StreamingAdjunct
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
