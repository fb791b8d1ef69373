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
    /// Streaming adjunct for a call on a user-defined function declared
    /// streamability="shallow-descent": the function reads downwards from each node of its first
    /// argument (which must be striding or grounded) without returning to it, so the result strides
    /// through the input. For each streamed node, the function body is inverted and registered as a
    /// watch anchored at that node, with the node bound to the first parameter.
    /// </summary>
    public class ShallowDescentFunctionCallAdjunct : DeclaredStreamabilityCallAdjunct, FeedMaker
    {
        protected override string getFunctionKind()
        {
            return "a shallow-descent function";
        }

        protected override PostureAndSweep fromFirstArgument(PostureAndSweep arg0, IList<string> reasons)
        {
            return requireStridingOrGrounded(arg0, Posture.STRIDING, reasons);
        }

        public override FeedMaker getFeedMaker(int arg)
        {
            return arg == 0 ? this : getDefaultFeedMaker(arg);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new DescentFeed((UserFunctionCall)getExpression(), @out, context, watchManager);
        }

        private sealed class DescentFeed : ItemFeed
        {
            private readonly WatchManager watchManager;
            private StreamableUserFunction function;
            private Component component;
            private Sequence[] args;

            public DescentFeed(UserFunctionCall call, ItemFeed result, XPathContext context, WatchManager watchManager)
                : base(call, result, context)
            {
                this.watchManager = watchManager;
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                UserFunctionCall call = (UserFunctionCall)getExpression();
                component = call.getTargetComponent(getContext());
                function = (StreamableUserFunction)component.getActor();
                function.makeInversion();
                args = evaluateOtherArguments(call, getContext());
            }

            private XPathContextMajor frameFor(Item item)
            {
                XPathContextMajor c = getContext().newContext();
                c.setCurrentComponent(component);
                Sequence[] frame = (Sequence[])args.Clone();
                frame[0] = item;
                c.setStackFrame(function.getStackFrameMap(), frame);
                return c;
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                XPathContextMajor c = frameFor(node);
                Watch watch = function.getInversion().getWatch(watchManager, new EnclosedFeed(getResultFeed(), c), c);
                watch.setPipelineConfiguration(getPipelineConfiguration());
                watch.setAnchorNode(node);
                // Added while the node is being started, so the watch is told about the node too.
                watchManager.addWatch(watch, true);
                return null;
            }

            public override void endSelectedParentNode(Location locationId)
            {
            }

            public override void append(Item item)
            {
                try
                {
                    Sequence[] actual = (Sequence[])args.Clone();
                    actual[0] = item;
                    processItems(function.call(getContext(), actual).iterate(), getNextOutputter());
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }
        }
    }
}
