/*
 * Builds the watch for an xsl:apply-templates whose selected nodes come from the stream.
 * getWatchMaker chooses how the select expression is watched, and makeItemFeed builds the
 * ApplyTemplatesAction that receives the selected items, set up with the target mode, the watch
 * manager and the evaluated parameters.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:apply-templates in a streamable mode: the nodes selected from the
    /// stream are handed to an <see cref="ApplyTemplatesAction"/>, which applies the mode's template
    /// rules to each as it streams past.
    /// </summary>
    public class ApplyTemplatesAdjunct : StreamingAdjunct, FeedMaker
    {
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            ApplyTemplates inst = (ApplyTemplates)getExpression();
            Expression select = inst.getSelectExpression();
            // A select expression whose posture is not incremental cannot be watched here, so the
            // inherited watch maker is used.
            if (!Streamability.isIncrementalPosture(Streamability.getPosture(select)))
            {
                return base.getWatchMaker(forGrouping);
            }
            // If the select expression reduces to a streaming pattern, a Trigger hands each
            // matching node directly to a new action.
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(select, getConfiguration(), null);
            if (selection != null)
            {
                return (watchManager, @out, context) =>
                    new Trigger(selection, makeItemFeed(watchManager, @out, context), context);
            }
            // Otherwise the select expression's own adjunct is used to watch it, and its output is
            // chained into the action feed.
            WatchMaker selectWM = makeStreamingAdjunct(getConfiguration(), select).getWatchMaker(forGrouping);
            if (selectWM == null)
            {
                return base.getWatchMaker(forGrouping);
            }
            return (watchManager, @out, context) =>
                selectWM(watchManager, makeItemFeed(watchManager, @out, context), context);
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            ApplyTemplates inst = (ApplyTemplates)getExpression();
            ApplyTemplatesAction action = new ApplyTemplatesAction(inst, @out, context);
            // The mode and the parameters are evaluated with the dynamic context passed in, each
            // time a feed is made, rather than once per adjunct.
            action.setMode(inst.getTargetMode(context));
            action.setWatchManager(watchManager);
            action.setActualParams(Instruction.assembleParams(context, inst.getActualParams()));
            action.setTunnelParams(Instruction.assembleTunnelParams(context, inst.getTunnelParams()));
            return action;
        }
    }
}
