using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;

namespace Saxon.Eej.ee.stream.adjunct;

/**
 * A streaming adjunct for the ElementCreator expression class, used for instructions that
 * create new element nodes such as xsl:element and xsl:copy, in the absence of an
 * xsl:on-empty clause
 */
public class ElementCreatorAdjunct : ParentConstructorAdjunct, FeedMaker {

    public override FeedMaker getFeedMaker(int arg) {
        var k = (ElementCreator)getExpression();
        var cmo = Streamability.getConsumingOperand(k);
        // This feed is used only when the consuming operand is the content expression. Any other
        // consuming operand uses the default feed maker.
        return cmo.getChildExpression() == k.getContentExpression() ? this : getDefaultFeedMaker(arg);
    }

    /**
     * Make an ItemFeed to which watches can deliver data, of a posture suitable
     * for the expression in question (the posture is a property of the declared
     * streamability of the expression).
     *
     * @param watchManager the Watch Manager that provides information about watches
     *                     that have been registered.
     * @return an ItemFeed that accepts such data as described above.
     */

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context) {
        return new ElementCreatorFeed(getExpression(), output, context);
    }
}
