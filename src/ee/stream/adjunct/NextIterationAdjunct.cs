/*
 * Supplies a feed maker for every argument number. Each one wraps the downstream feed in a
 * NextIterationFeed that records which argument it serves.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// StreamingAdjunct for the "next-iteration" xsl instruction
	/// </summary>
	public class NextIterationAdjunct : StreamingAdjunct {
        public override FeedMaker getFeedMaker(int arg) {
			return new FeedMakerDelegate((WatchManager watchManager, ItemFeed @out, XPathContext context) =>
			{
				return new NextIterationFeed(getExpression(), @out, context, arg);
			});
        }
    }
}
