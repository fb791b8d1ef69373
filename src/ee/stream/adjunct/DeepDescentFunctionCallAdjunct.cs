/*
 * Decides whether a call to a user-written function can stream its first argument into the
 * function body, and builds the feed that runs such a call. Streaming requires a striding or
 * grounded first argument and grounded, motionless other arguments. Unless the first argument is
 * grounded, the function body must also crawl without being free-ranging. At run time the feed
 * evaluates the arguments once on open. Each streamed node or item is then bound to local variable
 * slot 0 and handed to a watch built from the function's inversion, which writes to the result
 * feed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using System;
using System.Collections.Generic;
using Configuration = Saxon.Hej.Configuration;
using Item = Saxon.Hej.om.Item;
using Outputter = Saxon.Hej.@event.Outputter;
using Receiver = Saxon.Hej.@event.Receiver;
using Sequence = Saxon.Hej.om.Sequence;
using Location = Saxon.Hej.s9api.Location;
using XPathException = Saxon.Hej.trans.XPathException;
using OperandUsage = Saxon.Hej.expr.OperandUsage;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
	/// Streaming support for calls to xsl:function. This Adjunct allows a call upon a user-written
	/// function to be used as a construct in a streaming path expression, either as one of the steps,
	/// or as the controller of a trigger pattern.
	/// </summary>
	public class DeepDescentFunctionCallAdjunct : TransmissionAdjunct
    {

        public override PostureAndSweep computeStreamability(Saxon.Eej.ee.trans.ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            // A scratch list stands in when none is given, so the checks below can add reasons
            // without null tests; those reasons are then discarded.
            if (reasons == null)
            {
                reasons = new List<String>();
            }
            var fcall = (UserFunctionCall)getExpression();
            var target = fcall.getFunction();


            var defn = fcall.getOperanda().copy();
            defn[0].setUsage(OperandUsage.TRANSMISSION);
            for (int i = 1; i < defn.Length; i++)
            {
                defn[i].setUsage(Operand.typeDeterminedUsage(target.getArgumentType(i).getPrimaryType())); // use type-determined usage for now
            }

            var arg0Props = Streamability.getStreamability(fcall.getArg(0), contextInfo, reasons);
            var arg0StriderStatus = arg0Props.getPosture();

            // For example, a first argument with crawling posture fails here, and the whole call
            // becomes roaming and free-ranging.
            if (arg0StriderStatus != Posture.STRIDING && arg0StriderStatus != Posture.GROUNDED)
            {
                reasons.Add("Posture of first argument to a deep-descent function must be striding or grounded");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            // Each argument from index 1 onward must be exactly grounded and motionless; the first
            // that is not ends the analysis.
            for (int i = 1; i < fcall.getArity(); i++)
            {
                var arg = fcall.getArg(i);
                var rat = Streamability.getStreamability(arg, contextInfo, reasons);
                if (rat != PostureAndSweep.GROUNDED_AND_MOTIONLESS)
                {
                    reasons.Add("Posture of the second and subsequent arguments to a deep-descent function " +
                                        "must (for now) be grounded and motionless");
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            // A grounded first argument needs no analysis of the body: the call is grounded and
            // keeps the argument's own sweep.
            if (arg0StriderStatus == Posture.GROUNDED)
            {
                return new PostureAndSweep(Posture.GROUNDED, arg0Props.getSweep());
            }
            // For a striding first argument the function body itself is analysed; it must have
            // crawling posture and must not be free-ranging.
            var curtailment = Streamability.getStreamability(target.getBody(), contextInfo, reasons);
            if (curtailment.getPosture() != Posture.CRAWLING)
            {
                reasons.Add("The body of the deep-descent function must have crawling posture");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (curtailment.getSweep() == Sweep.FREE_RANGING)
            {
                reasons.Add("The body of the deep-descent function must have motionless or consuming sweep");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }

            // The formal and actual first-argument types are each tested for overlap with the
            // document or element node kinds. Only when both can be such nodes is the sweep forced
            // to consuming, keeping the argument's posture. Otherwise the first argument's posture
            // and sweep are returned unchanged.
            var th = getConfiguration().getTypeHierarchy();
            var formalArgType = target.getArgumentType(0).getPrimaryType();
            var argIsNodeLike = th.relationship(formalArgType, NodeKindTest.DOCUMENT) != Affinity.DISJOINT ||
                                th.relationship(formalArgType, NodeKindTest.ELEMENT) != Affinity.DISJOINT;

            var actualArgType = fcall.getArg(0).getItemType();
            var actualArgIsNodeLike = th.relationship(actualArgType, NodeKindTest.DOCUMENT) != Affinity.DISJOINT ||
                                      th.relationship(actualArgType, NodeKindTest.ELEMENT) != Affinity.DISJOINT;

            // There's a problem here. If the argument has free-ranging posture then our inversion
            // won't allow for the invoked function to move to parent and sibling nodes.
            // but it's hard to handle this check before a massive redesign of the streaming strategy.
            // For now, I'm introducing a hack here which isn't quite right
            // but will rule out some other cases that we currently don't support: use (transmission + consuming)
            // instead of free-ranging for the actual argument

            if (argIsNodeLike && actualArgIsNodeLike)
            {
                return new PostureAndSweep(arg0StriderStatus, Sweep.CONSUMING);
            }
            return arg0Props;
        }

        /// <summary>
        /// A watch maker is returned only if a streaming pattern can be made from the first
        /// argument. It builds a Trigger on that pattern whose action is a new
        /// DeepDescentFunctionCallAction each time; null means no watch maker is available.
        /// </summary>
        public override WatchMaker getWatchMaker(Boolean forGrouping)
        {
            var arg0 = ((UserFunctionCall)getExpression()).getArg(0);
            var selection = StreamingPatternMaker.makeStreamingPattern(arg0, getConfiguration(), null);
            if (selection != null)
            {
                return (watchManager, output, context) =>
                {
                    var filter = new DeepDescentFunctionCallAction(getExpression(), output, context);
                    filter.setWatchManager(watchManager);
                    return new Trigger(selection, filter, context);
                };
            }
            return null;
        }


        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
        {
            var filter = new DeepDescentFunctionCallAction(getExpression(), output, context);
            filter.setWatchManager(watchManager);
            return filter;
        }

        /// <summary>
        /// Runs one call of the function over streamed input. open must run first to prepare the
        /// context, and setWatchManager must be called before any node, item or close arrives.
        /// </summary>
        private class DeepDescentFunctionCallAction : ItemFeed

        {
            private Saxon.Hej.expr.XPathContextMajor localContext;
            private WatchManager watchManager;
            private StreamableUserFunction targetFunction;
            private Watch innerWatch;
            private Boolean started;

            internal DeepDescentFunctionCallAction(Expression functionCall, ItemFeed output, XPathContext context) :
                    base(functionCall, output, context)
            {
            }

            /// <summary>
            /// Resolves the target component for this context and has the function build its
            /// inversion. It then prepares a new major context whose stack frame holds the
            /// evaluated arguments. Resetting started means the next use creates a fresh inner
            /// watch.
            /// </summary>
            public override void open(Saxon.Eej.ee.stream.watch.Terminator terminator)
            {
                base.open(terminator);
                UserFunctionCall ufc = (UserFunctionCall)getExpression();
                Component comp = ufc.getTargetComponent(getContext());
                targetFunction = (StreamableUserFunction)comp.getActor();
                targetFunction.makeInversion();
                localContext = getContext().newContext();
                localContext.setCurrentComponent(comp);
                Sequence[] argValues = ufc.evaluateArguments(getContext(), true);
                localContext.setStackFrame(targetFunction.getStackFrameMap(), argValues);
                started = false;
            }

            public void setWatchManager(WatchManager watchManager)
            {
                this.watchManager = watchManager;
            }

            /// <summary>
            /// The selected node replaces stack slot 0, and the inner watch is anchored on it and
            /// registered with the watch manager. endSelectedParentNode removes the watch again.
            /// Returning null offers no receiver for the node's content.
            /// </summary>
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                localContext.setLocalVariable(0, (Item)node);
                start();
                innerWatch.setAnchorNode(node);
                watchManager.addWatch(innerWatch, false);
                return null;
            }

            /// <summary>
            /// Creates and opens the inner watch from the function's inversion at most once per
            /// open. The watch writes to this feed's result feed and evaluates in localContext.
            /// </summary>
            void start()
            {
                if (!started) {
                    started = true;
                    ComponentInversion inv = targetFunction.getInversion();
                    innerWatch = inv.getWatch(watchManager, getResultFeed(), localContext);
                    innerWatch.open(new Saxon.Eej.ee.stream.watch.Terminator());
                }
            }

            /// <summary>
            /// An item arriving directly is bound to slot 0 and passed to the inner watch's action,
            /// which requires that watch to be a Trigger. Items are ignored once the feed has
            /// failed.
            /// </summary>
            public override void append(Item item)
            {
                if (!hasFailed())
                {
                    ((XPathContext)localContext).setLocalVariable(0, item);
                    start();
                    ((Trigger)innerWatch).getAction().append(item);
                }
            }

            public override void endSelectedParentNode(Location locationId)
            {
                watchManager.removeWatch(innerWatch);
            }

            /// <summary>
            /// start() runs first so the inner watch exists even if no node or item arrived,
            /// letting it close before this feed closes.
            /// </summary>
            public override void close()
            {
                start();
                innerWatch.close();
                base.close();
            }

        }
    }
}
