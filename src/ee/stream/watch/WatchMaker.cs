using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Makes the trigger that drives the streamed evaluation of an expression: the trigger watches the
    /// input for the nodes that the expression selects and hands them to <paramref name="out"/>.
    /// </summary>
    public delegate Trigger WatchMaker(WatchManager watchManager, ItemFeed @out, XPathContext context);
}
