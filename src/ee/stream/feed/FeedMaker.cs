using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// Makes the item feed that evaluates an expression in push mode: items of the expression's
    /// streamed operand are sent to the returned feed, which sends the expression's result to
    /// <paramref name="out"/>.
    /// </summary>
    public interface FeedMaker
    {
        ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context);
    }
}
