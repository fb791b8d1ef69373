using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:apply-imports: the context node (the node matched by the current
    /// template rule, which is the anchor here) is handed to an <see cref="ApplyImportsAction"/>,
    /// which applies the imported template rules to it as it streams past.
    /// </summary>
    public class ApplyImportsAdjunct : StreamingAdjunct
    {
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            return (watchManager, @out, context) =>
            {
                ApplyImportsAction action = new ApplyImportsAction(getExpression(), @out, context);
                action.setMode(context.getCurrentMode());
                action.setWatchManager(watchManager);
                return new Trigger(AnchorPattern.getInstance(), action, context);
            };
        }
    }
}
