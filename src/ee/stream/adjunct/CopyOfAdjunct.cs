/*
 * Creates the streaming feed for xsl:copy-of: a CopyOfFeed set up from the CopyOf instruction's
 * namespace, accumulator and validation settings.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
	/// Streaming support for xsl:copy-of
	/// </summary>
	public class CopyOfAdjunct : ComposingAdjunct, FeedMaker
    {

        public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed output, XPathContext context)
        {
            var cof = new CopyOfFeed(watchManager, output, context);
            var copier = (CopyOf)getExpression();
            cof.setCopyNamespaces(copier.isCopyNamespaces());
            cof.setCopyAccumulators(copier.isCopyAccumulators());
            // The validation action and the schema type are passed together as the feed's
            // validation options.
            cof.setValidationOptions(copier.getValidationAction(), copier.getSchemaType());
            return cof;
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
        {
            // Both entry points return an identically configured CopyOfFeed.
            return makeComposingAction(watchManager, output, context);
        }
    }
}
