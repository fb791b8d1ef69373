using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a call on a user-defined function declared streamability="filter": the
    /// function returns some of the nodes of its first argument, deciding for each without reading its
    /// content, so the result has the posture and sweep of the first argument. The function is called
    /// for each node as it arrives, and the node is passed on if the result contains it.
    /// </summary>
    public class FilterFunctionCallAdjunct : StreamingAdjunct, FeedMaker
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
                        reasons.Add("The arguments after the first in a call on a filter function must be grounded and motionless");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            return arg0;
        }

        public override FeedMaker getFeedMaker(int arg)
        {
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new AscentFunctionCallAdjunct.PerNodeCallFeed((UserFunctionCall)getExpression(), @out, context, true);
        }
    }
}
