using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for an expression selecting the first item of a sequence (E[1]): the first
    /// item is passed on and the rest of the input is not needed.
    /// </summary>
    public class FirstItemExpressionAdjunct : FilteringAdjunct
    {
        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            return new SubsequenceStreamer.SubsequenceFilter(1, 1);
        }
    }
}
