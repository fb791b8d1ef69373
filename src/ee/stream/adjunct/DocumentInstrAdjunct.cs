using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct;

/**
 * A streaming adjunct for the xsl:document streaming instruction (without an xsl:on-empty
 * clause or an xsl:on-non-empty clause).
 */
public class DocumentInstrAdjunct : ParentConstructorAdjunct, FeedMaker {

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
        return new DocumentInstrFeed(getExpression(), output, context);
    }

    /**
     * ItemFeed class that implements the logic equivalent to xsl:document
     */
    public class DocumentInstrFeed : ComplexNodeEventFeed {
        public DocumentInstrFeed(Expression exp, ItemFeed result, XPathContext context)
            : base(exp, result, context) {
        }

        protected internal override void processLeft(XPathContext context) {
            var inst = (DocumentInstr)getExpression();

            try {
                // When types are not preserved, the validator is inserted in front of next. This
                // must happen before startDocument so the validator sees the complete document.
                if(!inst.isPreservingTypes()) {
                    Receiver validator =
                        context.getConfiguration().getDocumentValidator(next,
                                                                        inst.getStaticBaseURIString(),
                                                                        inst.getValidationOptions(),
                                                                        inst.getLocation());
                    next = new ComplexContentOutputter(validator);
                }
                // processLeft runs before the content and processRight after it. This
                // startDocument pairs with the endDocument in processRight.
                next.startDocument(0);
            } catch (XPathException err) {
                // The location and context are filled in only where the error does not already
                // carry them.
                err.maybeSetLocation(inst.getLocation());
                err.maybeSetContext(context);
                dynamicError(err);
            }
        }

        protected internal override void processRight(XPathContext context) {
            next.endDocument();
        }
    }
}
