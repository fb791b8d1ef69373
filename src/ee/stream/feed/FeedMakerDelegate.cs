using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// A <code>FeedMakerDelegate</code> is an implementation of the <code>FeedMaker</code> interface that delegates
    /// to a lambda expression.
    /// </summary>
    public class FeedMakerDelegate : FeedMaker
    {
        private Lambda @delegate;

        /// <summary>
        /// The lambda is called again for every feed requested; no feed is cached.
        /// </summary>
        public FeedMakerDelegate(Lambda @delegate)
        {
            this.@delegate = @delegate;
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return @delegate(watchManager, @out, context);
        }

        public delegate ItemFeed Lambda(WatchManager watchManager, ItemFeed @out, XPathContext context);
    }
}
