using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:for-each and for path expressions (E1/E2): the action is evaluated
    /// once for each item that the select expression delivers, with that item as the context item.
    /// Under streaming, the select expression becomes a watch; for each streamed node it selects, a
    /// motionless action is evaluated at once, and a consuming action is inverted and registered as a
    /// watch anchored at the node, so that it reads the node's subtree as it streams past.
    /// </summary>
    public class ForEachAdjunct : StreamingAdjunct, FeedMaker
    {
        private static Expression selectOf(Expression exp)
        {
            if (exp is SlashExpression)
            {
                return ((SlashExpression)exp).getSelectExpression();
            }
            if (exp is IterateInstr)
            {
                return ((IterateInstr)exp).getSelectExpression();
            }
            return ((ForEach)exp).getSelectExpression();
        }

        private static Expression actionOf(Expression exp)
        {
            if (exp is SlashExpression)
            {
                return ((SlashExpression)exp).getActionExpression();
            }
            if (exp is IterateInstr)
            {
                return ((IterateInstr)exp).getActionExpression();
            }
            return ((ForEach)exp).getActionExpression();
        }

        /// <summary>
        /// The streamability rules of xsl:for-each (also used for path expressions and xsl:iterate):
        /// with a grounded select the general rules apply; otherwise the action is analysed with the
        /// select's posture as context posture, the result has the action's posture, and the sweep is
        /// the wider of the two sweeps. A free-ranging action, or a consuming action over crawling
        /// (possibly nested) nodes, is not streamable.
        /// </summary>
        public static PostureAndSweep getStreamability(Expression inst, ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            Expression select = selectOf(inst);
            Expression action = actionOf(inst);
            PostureAndSweep s = Streamability.getStreamability(select, contextInfo, reasons);
            if (s.getPosture() == Posture.GROUNDED)
            {
                return Streamability.generalStreamabilityRules(inst, inst.operands(), contextInfo, reasons);
            }
            if (s.getPosture() == Posture.ROAMING)
            {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            ContextItemStaticInfoEE actionContext = new ContextItemStaticInfoEE(select.getItemType(), false, s.getPosture());
            PostureAndSweep a = Streamability.getStreamability(action, actionContext, reasons);
            if (a.getPosture() == Posture.ROAMING || a.getSweep() == Sweep.FREE_RANGING)
            {
                if (reasons != null)
                {
                    reasons.Add("The action of " + inst.getExpressionName() + " is not streamable");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (s.getPosture() == Posture.CRAWLING && a.getSweep() == Sweep.CONSUMING)
            {
                if (reasons != null)
                {
                    reasons.Add("The select expression of " + inst.getExpressionName() +
                                " can select nested nodes, and the action consumes them");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            return new PostureAndSweep(a.getPosture(), Streamability.wider(s.getSweep(), a.getSweep()));
        }

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            return getStreamability(getExpression(), contextInfo, reasons);
        }

        /// <summary>
        /// For a path E1/E2 whose step E2 is an axis step or ".": the pattern matching the nodes that
        /// the step selects from the nodes that E1's pattern matches. Null otherwise.
        /// </summary>
        public override Pattern toStreamingPattern(Configuration config)
        {
            Expression exp = getExpression();
            Expression step = actionOf(exp);
            Pattern origin = exp is SlashExpression ? Streamability.toStreamingPattern(selectOf(exp), config) : null;
            if (origin == null || step is ContextItemExpression)
            {
                return origin;
            }
            return step is AxisExpression ? AxisExpressionAdjunct.stepPattern((AxisExpression)step, origin) : null;
        }

        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Expression exp = getExpression();
            Expression select = selectOf(exp);
            Expression action = actionOf(exp);
            Configuration config = getConfiguration();
            if (!Streamability.isIncrementalPosture(Streamability.getPosture(select)))
            {
                return base.getWatchMaker(forGrouping);
            }
            Inversion actionInversion = Streamability.getSweep(action) == Sweep.CONSUMING
                ? Inversion.invertExpression(action, forGrouping)
                : null;
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(select, config, null);
            if (selection != null)
            {
                return (watchManager, @out, context) =>
                    new Trigger(selection, new ForEachAction(watchManager, action, actionInversion, @out, context), context);
            }
            StreamingAdjunct sa = makeStreamingAdjunct(config, select);
            if (sa is TransmissionAdjunct)
            {
                return (watchManager, @out, context) =>
                    ((TransmissionAdjunct)sa).makeTransmissionFlow(watchManager, select,
                        new ForEachAction(watchManager, action, actionInversion, @out, context), context);
            }
            WatchMaker selectWM = sa.getWatchMaker(forGrouping);
            if (selectWM == null)
            {
                throw new XPathException("No watch found for " + select.toShortString(), "SXST0067", exp.getLocation());
            }
            return (watchManager, @out, context) =>
                selectWM(watchManager, new ForEachAction(watchManager, action, actionInversion, @out, context), context);
        }

        /// <summary>
        /// The feed for the items of the select expression when they are delivered by another feed.
        /// </summary>
        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            Expression action = actionOf(getExpression());
            Inversion actionInversion = Streamability.getSweep(action) == Sweep.CONSUMING
                ? Inversion.invertExpression(action, false)
                : null;
            return new ForEachAction(watchManager, action, actionInversion, @out, context);
        }

        /// <summary>Evaluates the action for each item or streamed node it is given.</summary>
        private sealed class ForEachAction : ItemFeed
        {
            private readonly WatchManager watchManager;
            private readonly Expression action;
            private readonly Inversion actionInversion;
            private int position;

            public ForEachAction(WatchManager watchManager, Expression action, Inversion actionInversion,
                                 ItemFeed result, XPathContext context) : base(action, result, context)
            {
                this.watchManager = watchManager;
                this.action = action;
                this.actionInversion = actionInversion;
            }

            public override void open(Terminator terminator)
            {
                base.open(terminator);
                position = 0;
            }

            private XPathContextMajor focusOn(Item item)
            {
                XPathContextMajor c = getContext().newContext();
                c.setCurrentIterator(new ManualIterator(item, ++position));
                return c;
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                if (hasFailed())
                {
                    return null;
                }
                XPathContextMajor c = focusOn(node);
                if (actionInversion == null)
                {
                    evaluate(c);
                }
                else
                {
                    Trigger watch = actionInversion.getWatch(watchManager, new EnclosedFeed(getResultFeed(), c), c);
                    watch.setPipelineConfiguration(getPipelineConfiguration());
                    watch.setAnchorNode(node);
                    // Added while the node is being started, so the watch is told about the node too.
                    watchManager.addWatch(watch, true);
                }
                return null;
            }

            public override void endSelectedParentNode(Location locationId)
            {
            }

            public override void append(Item item)
            {
                if (!hasFailed())
                {
                    evaluate(focusOn(item));
                }
            }

            private void evaluate(XPathContext c)
            {
                try
                {
                    processItems(action.iterate(c), getNextOutputter());
                }
                catch (XPathException e)
                {
                    dynamicError(e);
                }
            }
        }
    }
}
