/*
 * Decides whether xsl:iterate can stream and, if it can, builds the watch that feeds the selected
 * items into an IterateAction. To stream, the parameter initializer and the on-completion
 * expression must both be motionless, and then the for-each rules apply. The watch maker sends the
 * select either through a streaming-pattern trigger or through the select's own transmission flow.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;
using Configuration = Saxon.Hej.Configuration;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for the xsl:iterate expression
    /// </summary>
    public class IterateAdjunct : TransmissionAdjunct, FeedMaker
	{

        public override PostureAndSweep computeStreamability(
                ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            IterateInstr inst = (IterateInstr) getExpression();
            // Each check returns roaming and free-ranging as soon as it fails, so at most one of
            // these two reasons is added here.
            if (Streamability.getStreamability(inst.getInitiallyExp(), contextInfo, reasons).getSweep() != Sweep.MOTIONLESS) {
                if (reasons != null) {
                    reasons.Add("The xsl:param initializer is not motionless");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            if (Streamability.getStreamability(inst.getOnCompletion(), contextInfo, reasons).getSweep() != Sweep.MOTIONLESS) {
                if (reasons != null) {
                    reasons.Add("The xsl:on-completion expression is not motionless");
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }

            return ForEachAdjunct.getStreamability(inst, contextInfo, reasons);
        }

        public override WatchMaker getWatchMaker(bool forGrouping) {
            IterateInstr inst = (IterateInstr) getExpression();
            Expression select = inst.getSelectExpression();
            Expression action = inst.getActionExpression();
            Configuration config = getConfiguration();
            // A grounded select has nothing to stream, so null tells the caller that no watch is
            // made.
            if (Streamability.getPosture(select) == Posture.GROUNDED) {
                return null;
            }

            // The action's inversion, the pattern and the select's adjunct are worked out once.
            // Every watch made by the lambda shares them but gets its own IterateAction.
            Inversion actionInversion = Streamability.getSweep(action) != Sweep.CONSUMING ? null : Inversion.invertExpression(action, forGrouping);
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(select, config, null);
            StreamingAdjunct sa = makeStreamingAdjunct(config, select);

            return (watchManager, @out, context) => {
                IterateAction iterateAction = new IterateAction(watchManager, getExpression(), @out, context);
                iterateAction.setInversion(actionInversion);
                if (selection != null) {
                    return new Trigger(selection, iterateAction, context);
                } else {
                    // When no pattern could be made, the select's adjunct is cast to a
                    // transmission adjunct and chains the select's flow into the action.
                    return ((TransmissionAdjunct) sa).makeTransmissionFlow(watchManager, select, iterateAction, context);
                }
            };
        }

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new IterateAction(watchManager, getExpression(), @out, context);
        }

    }
}
