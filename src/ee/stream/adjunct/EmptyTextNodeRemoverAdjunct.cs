using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;

namespace Saxon.Eej.ee.stream.adjunct;

/**
 * Streaming adjunct for the expression class EmptyTextNodeRemover, which arises under
 * xsl:strip-space.
 */
public class EmptyTextNodeRemoverAdjunct : StreamingAdjunct, FeedMaker {
    /*@Nullable*/
    public override WatchMaker? getWatchMaker(bool forGrouping) {
        var k = (EmptyTextNodeRemover)getExpression();
        // A base expression that is not consuming does not read the stream, so it needs no watch.
        if (Streamability.getSweep(k) != Sweep.CONSUMING) {
            return null;
        }
        Expression bse = k.getBaseExpression();
        // The base expression, read as a pattern, selects the streamed nodes. A Trigger routes
        // each match into the filtering feed made by makeItemFeed.
        Pattern selection = StreamingPatternMaker.makeStreamingPattern(bse, getConfiguration(), null);
        if (selection != null) {
            return (watchManager, output, context) => {
                var destination = makeItemFeed(watchManager, output, context);
                var trigger = new Trigger(selection, destination, context);
                // The trigger shares the pipeline configuration of the watch manager.
                trigger.setPipelineConfiguration(watchManager.getPipelineConfiguration());
                return trigger;
            };
        } else {
            // When the base expression cannot be made into a pattern, there is no watch maker.
            return null;
        }
    }


        /**
     * Make an ItemFeed to which watches can deliver data, of a posture suitable
     * for the expression in question (the posture is a property of the declared
     * streamability of the expression).
     *
     * @param watchManager the Watch Manager that provides information about watches
     *                     that have been registered.
     * @return an ItemFeed that accepts such data as described above.
     */

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context) {
        // Non-text items always pass. Text nodes pass only if their string value has at least one
        // character, so whitespace-only text is kept.
        return new FilteringFeed(watchManager, output, context,
            new FilteringFeed.FilterLambda((item, position) => !AdjacentTextNodeMerger.isTextNode(item) || !item.getUnicodeStringValue().isEmpty()
                ? FilteringFeed.FilterResult.MATCHES
                : FilteringFeed.FilterResult.SKIP));
    }
}
