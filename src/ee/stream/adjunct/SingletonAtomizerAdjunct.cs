using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for the atomization of a value that must be a single item (or empty, where
    /// the expression allows it): as for atomization, but more than one atomic value is an error.
    /// </summary>
    public class SingletonAtomizerAdjunct : TransmissionAdjunct
    {
        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
        {
            return new AtomizerAdjunct.AtomizingFeed(getExpression(), outputItemFeed, context, true);
        }
    }
}
