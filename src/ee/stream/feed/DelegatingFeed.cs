using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// A delegating feed is a feed that delegates its work to a <code>ProxyOutputter</code>; the feed
    /// behind that outputter is reported as the result feed, and items are appended through the proxy.
    /// </summary>
    public abstract class DelegatingFeed : ItemFeed
    {
        public DelegatingFeed(ProxyOutputter proxy, XPathContext context) : base(proxy, context, true)
        {
        }

        public override ItemFeed getResultFeed()
        {
            // Assumes the next outputter is a ProxyOutputter whose own next outputter is an
            // ItemFeed; any other setup fails with a cast exception.
            return (ItemFeed)((ProxyOutputter)getNextOutputter()).getNextOutputter();
        }

        public override void append(Item item)
        {
            ((ProxyOutputter)getNextOutputter()).append(item);
        }
    }
}
