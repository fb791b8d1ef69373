using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:choose and conditional expressions. The conditions are motionless, so
    /// they are evaluated when evaluation starts; the chosen branch is then inverted and watched if it
    /// reads the stream, or simply evaluated if it does not.
    /// </summary>
    public class ChooseAdjunct : StreamingAdjunct
    {
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Choose choose = (Choose)getExpression();
            return (watchManager, @out, context) =>
            {
                // The output is opened here; the branch's feeds must not open it again.
                @out.open(new Terminator());
                ItemFeed output = new NoOpenFeed(@out, context);
                Expression action = null;
                for (int i = 0; i < choose.getNumberOfConditions(); i++)
                {
                    if (ExpressionTool.effectiveBooleanValue(choose.getCondition(i).iterate(context)))
                    {
                        action = choose.getAction(i);
                        break;
                    }
                }
                if (action != null && Streamability.getSweep(action) == Sweep.CONSUMING)
                {
                    return Inversion.invertExpression(action, forGrouping).getWatch(watchManager, output, context);
                }
                if (action != null)
                {
                    ItemFeed.processItems(action.iterate(context), output);
                }
                // Nothing more is to be read: a trigger that matches no node, whose feed passes
                // nothing, closes the output at the end.
                return new Trigger(new NodeTestPattern(ErrorType.getInstance()),
                    new FilteringFeed(watchManager, output, context, FilteringFeed.OpaqueFilter), context);
            };
        }
    }
}
