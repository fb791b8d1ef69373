using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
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
    public class ShallowDescentFunctionCallAdjunct : StreamingAdjunct, FeedMaker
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
                        reasons.Add("The arguments after the first in a call on a shallow-descent function must be grounded and motionless");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            switch (arg0.getPosture())
            {
                case Posture.GROUNDED:
                    return arg0;
                case Posture.STRIDING:
                    return new PostureAndSweep(Posture.STRIDING, Sweep.CONSUMING);
                default:
                    if (reasons != null)
                    {
                        reasons.Add("The first argument of a call on a shallow-descent function must be striding or grounded");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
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
                args = new Sequence[call.getArity()];
                for (int i = 1; i < args.Length; i++)
                {
                    args[i] = Saxon.Hej.value.SequenceExtent.from(call.getArg(i).iterate(getContext()));
                }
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
                Watch watch = function.getInversion().getWatch(watchManager, new NoCloseFeed(getResultFeed(), c), c);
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

        /// <summary>Passes everything on to a feed that it neither opens nor closes.</summary>
        private sealed class NoCloseFeed : NoOpenFeed
        {
            public NoCloseFeed(ItemFeed result, XPathContext context) : base(result, context)
            {
            }

            public override void close()
            {
            }
        }
    }
}
