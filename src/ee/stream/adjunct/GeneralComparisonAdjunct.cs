using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for general comparisons (=, !=, &lt; and so on) with one streamed operand: the
    /// atomic values of the streamed operand are compared with those of the other operand as they
    /// arrive, and the result is known (and reading can stop) as soon as one comparison succeeds.
    /// </summary>
    public class GeneralComparisonAdjunct : StreamingAdjunct
    {
        public override FeedMaker getFeedMaker(int arg)
        {
            GeneralComparison gc = (GeneralComparison)getExpression();
            return new FeedMakerDelegate((watchManager, @out, context) =>
            {
                switch (gc.getSingletonOperator())
                {
                    case Token.FEQ:
                        return new GeneralComparisonEqualityFeed(watchManager, gc, arg, @out, context);
                    case Token.FNE:
                        return new GeneralComparisonInequalityFeed(watchManager, gc, arg, @out, context);
                    default:
                        return new GeneralComparisonMinimaxFeed(watchManager, gc, arg, @out, context);
                }
            });
        }
    }
}
