using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a call on a user-defined function declared streamability="filter": the
    /// function returns some of the nodes of its first argument, deciding for each without reading its
    /// content, so the result has the posture and sweep of the first argument. The function is called
    /// for each node as it arrives, and the node is passed on if the result contains it.
    /// </summary>
    public class FilterFunctionCallAdjunct : DeclaredStreamabilityCallAdjunct, FeedMaker
    {
        protected override string getFunctionKind()
        {
            return "a filter function";
        }

        protected override PostureAndSweep fromFirstArgument(PostureAndSweep arg0, IList<string> reasons)
        {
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
