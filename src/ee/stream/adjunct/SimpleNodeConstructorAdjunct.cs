using System.Collections.Generic;
using Saxon.Eej.ee.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for instructions that construct a node with simple content (attribute, text,
    /// comment, processing instruction, namespace). The content is read whole, so the constructed node
    /// is grounded; the sweep is that of the content. The content arrives through the default
    /// (buffering) feed.
    /// </summary>
    public class SimpleNodeConstructorAdjunct : StreamingAdjunct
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
