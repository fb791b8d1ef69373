using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// The destination of an action evaluated for one item inside a larger streamed evaluation:
    /// passes everything on to the result of the whole, which it neither opens nor closes.
    /// </summary>
    public sealed class EnclosedFeed : NoOpenFeed
    {
        public EnclosedFeed(ItemFeed result, XPathContext context) : base(result, context)
        {
        }

        public override void close()
        {
        }
    }
}
