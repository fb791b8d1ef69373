/*
 * Wraps streamed content in a new element: processLeft opens the element on the next outputter
 * before the content arrives, and processRight closes it afterwards. When types are not preserved,
 * processLeft first replaces next with a validating outputter, so the start tag, the content and
 * the end tag all pass through that validator.
 */
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.feed
{
    /// <summary>
    /// An ElementCreatorFeed receives a stream of events (as a <code>ComplexContentOutputter</code>)
    /// representing the content of an element, and constructs a new element in the same pipeline.
    /// </summary>
    public class ElementCreatorFeed : ComplexNodeEventFeed
    {
        public ElementCreatorFeed(Expression exp, ItemFeed parentExpressionFeed, XPathContext context) : base(exp, parentExpressionFeed, context)
        {
        }

        protected internal override void processLeft(XPathContext context)
        {
            ElementCreator instruction = (ElementCreator)getExpression();

            try
            {
                NodeName qName = instruction.getElementName(context, null);

                // With any validation action other than PRESERVE the start tag is annotated
                // Untyped; otherwise it is annotated AnyType.
                SchemaType typeAnnotation = instruction.getValidationAction() != Validation.PRESERVE ? Untyped.getInstance() : AnyType.getInstance();
                // The validator is built with this element's name as its top-level element. It is
                // wrapped in a ComplexContentOutputter so it can stand in for next.
                if (!instruction.isPreservingTypes())
                {
                    ParseOptions options = new ParseOptions(instruction.getValidationOptions());
                    options.setTopLevelElement(qName.getStructuredQName());
                    Receiver validator = context.getConfiguration().getElementValidator(next, options, instruction.getLocation());
                    next = new ComplexContentOutputter(validator);
                }

                // The base URI is filled in only when none is set, so a system id that is already
                // present is kept.
                if (next.getSystemId() == null)
                {
                    // set the correct baseURI property of the element (the test suite is not too forgiving on this one!)
                    next.setSystemId(instruction.getNewBaseURI(context, null));
                }

                int props = instruction.isBequeathNamespacesToChildren() ? 0 : 128;
                next.startElement(qName, typeAnnotation, instruction.getLocation(), props);

                // This must follow startElement so that the namespaces attach to the element just
                // opened.
                instruction.outputNamespaceNodes(next, qName, null);
            }
            catch (XPathException e)
            {
                // The error is given the instruction's location and this context, then rethrown to
                // the caller.
                e.maybeSetLocation(instruction.getLocation());
                e.maybeSetContext(context);
                throw;
            }
        }

        protected internal override void processRight(XPathContext context)
        {
            try
            {
                endElement();
            }
            catch (XPathException e)
            {
                // Unlike processLeft, this step does not throw a failure; it reports it through
                // dynamicError.
                dynamicError(e);
            }
        }

        public override string ToString()
        {
            return getExpression().toShortString();
        }
    }
}
