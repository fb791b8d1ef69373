using System.Collections.Generic;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:result-document: the content is written to a secondary result as a whole, so with respect to the principal result it is grounded. The content arrives through the default (buffering) feed.
    /// </summary>
    public class ResultDocumentAdjunct : StreamingAdjunct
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
