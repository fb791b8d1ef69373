using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Base of the adjuncts for expressions that apply an action to each item of their streamed
    /// operand (copy-of(), string() and the like). The watch of such an expression is the watch of
    /// the streamed operand, with the action's feed composed onto it.
    /// </summary>
    public abstract class ComposingAdjunct : StreamingAdjunct
    {
        /// <summary>Makes the feed that applies the expression's action to each item it is sent.</summary>
        public abstract ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed @out, XPathContext context);

        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Expression select = null;
            foreach (Operand o in getExpression().operands())
            {
                if (o.hasSameFocus() && Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING)
                {
                    select = o.getChildExpression();
                    break;
                }
            }
            if (select == null || !Streamability.isIncrementalPosture(Streamability.getPosture(select)))
            {
                return base.getWatchMaker(forGrouping);
            }
            Pattern selection = Streamability.toStreamingPattern(select, getConfiguration());
            if (selection != null)
            {
                return (watchManager, @out, context) =>
                    new Trigger(selection, makeComposingAction(watchManager, @out, context), context);
            }
            WatchMaker selectWM = makeStreamingAdjunct(getConfiguration(), select).getWatchMaker(forGrouping);
            if (selectWM == null)
            {
                return base.getWatchMaker(forGrouping);
            }
            return (watchManager, @out, context) =>
                selectWM(watchManager, makeComposingAction(watchManager, @out, context), context);
        }
    }
}
