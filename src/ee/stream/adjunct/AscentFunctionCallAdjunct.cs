using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a call on a user-defined function declared streamability="ascent": the
    /// function only looks upwards from the nodes of its first argument (at ancestors and their
    /// attributes, which are still open), so the result is climbing and no input is consumed by the
    /// function itself. The function is called for each node of the first argument as it arrives.
    /// </summary>
    public class AscentFunctionCallAdjunct : DeclaredStreamabilityCallAdjunct, FeedMaker
    {
        protected override string getFunctionKind()
        {
            return "an ascent function";
        }

        protected override PostureAndSweep fromFirstArgument(PostureAndSweep arg0, IList<string> reasons)
        {
            switch (arg0.getPosture())
            {
                case Posture.GROUNDED:
                    return arg0;
                case Posture.ROAMING:
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                default:
                    return new PostureAndSweep(Posture.CLIMBING, arg0.getSweep());
            }
        }

        public override FeedMaker getFeedMaker(int arg)
        {
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new PerNodeCallFeed((UserFunctionCall)getExpression(), @out, context, false);
        }

        /// <summary>
        /// Calls the function for each node (or item) of the streamed first argument, the other
        /// arguments having been evaluated when the feed opened. Without <c>filtering</c> the results
        /// are sent on; with it, the node itself is sent on (with its subtree, if streamed) when the
        /// result of the call contains it, and dropped otherwise.
        /// </summary>
        internal sealed class PerNodeCallFeed : ItemFeed
        {
            private readonly bool filtering;
            private Sequence[] args;
            private readonly Stack<bool> passed = new Stack<bool>();

            public PerNodeCallFeed(UserFunctionCall call, ItemFeed result, XPathContext context, bool filtering)
                : base(call, result, context)
            {
                this.filtering = filtering;
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                args = evaluateOtherArguments((UserFunctionCall)getExpression(), getContext());
            }

            private Sequence call(Item item)
            {
                args[0] = item;
                return ((UserFunctionCall)getExpression()).getFunction().call(getContext(), args);
            }

            private bool selects(Item item)
            {
                SequenceIterator iter = call(item).iterate();
                for (Item r; (r = iter.next()) != null;)
                {
                    if (r.Equals(item))
                    {
                        return true;
                    }
                }
                return false;
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                try
                {
                    if (!filtering)
                    {
                        processItems(call(node).iterate(), getNextOutputter());
                        passed.Push(false);
                        return null;
                    }
                    bool pass = selects(node);
                    passed.Push(pass);
                    return pass ? getResultFeed().startSelectedParentNode(node, locationId) : null;
                }
                catch (XPathException e)
                {
                    passed.Push(false);
                    dynamicError(e);
                    return null;
                }
            }

            public override void endSelectedParentNode(Location locationId)
            {
                if (passed.Pop())
                {
                    getResultFeed().endSelectedParentNode(locationId);
                }
            }

            public override void append(Item item)
            {
                try
                {
                    if (!filtering)
                    {
                        processItems(call(item).iterate(), getNextOutputter());
                    }
                    else if (selects(item))
                    {
                        getNextOutputter().append(item);
                    }
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }
        }
    }
}
