using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr.instruct;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:for-each-group over a streamed population. The items of the
    /// population are read as they stream past and copied (through the default, buffering feed), and
    /// the grouping and the action are then applied to the copies, so the result is grounded whatever
    /// the action does with the groups; the sweep is that of the population.
    /// </summary>
    public class ForEachGroupAdjunct : StreamingAdjunct
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            ForEachGroup inst = (ForEachGroup)getExpression();
            PostureAndSweep select = Streamability.getStreamability(inst.getSelectExpression(), contextInfo, reasons);
            if (select.getPosture() == Posture.GROUNDED)
            {
                return base.computeStreamability(contextInfo, reasons);
            }
            if (select.getPosture() == Posture.ROAMING || select.getSweep() == Sweep.FREE_RANGING)
            {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            return new PostureAndSweep(Posture.GROUNDED, select.getSweep());
        }
    }
}
