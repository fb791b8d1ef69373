/*
 * Builds the streaming feed for xsl:copy, which writes a shallow copy of each streamed node it is
 * given. The feed acts at two points for each node. processLeft, at the node's start, emits the
 * opening event: startElement plus namespaces for an element, startDocument for a document, or a
 * complete copy for any other kind. processRight, at the node's end, emits the matching close. The
 * node kind recorded at the start is what tells the end step which close, if any, to send.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Configuration = Saxon.Hej.Configuration;
using Outputter = Saxon.Hej.@event.Outputter;
using Receiver = Saxon.Hej.@event.Receiver;
using ReceiverOption = Saxon.Hej.@event.ReceiverOption;
using Location = Saxon.Hej.s9api.Location;
using ComplexContentOutputter = Saxon.Hej.@event.ComplexContentOutputter;
using ParseOptions = Saxon.Hej.lib.ParseOptions;
using Validation = Saxon.Hej.lib.Validation;
using NoElementsSpaceStrippingRule = Saxon.Hej.om.NoElementsSpaceStrippingRule;
using ValidationException = Saxon.Hej.type.ValidationException;
using System;
using System.Linq;
using UnicodeString = Saxon.Hej.str.UnicodeString;
using XPathException = Saxon.Hej.trans.XPathException;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
	/// Streaming support for xsl:copy
	/// </summary>
	public class CopyAdjunct : StreamingAdjunct, FeedMaker
    {

        /**
         * Method to make an item feed to which copy events are sent: this is a common service used by compound instructions
         * which include xsl:copy. Allows customization without subclassing.
         * @param watchManager The WatchManager
         * @param output        The push pipeline to which xsl:copy should write
         * @param context       The dynamic context
         * @return the filter which (if triggered by its watch) will append a copy of the streamed node to the push pipeline it encapsulates
         */

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
        {
            return new CopyFeed((Copy) getExpression(), output, context);
        }

        private class CopyFeed : ComplexNodeEventFeed
        {
            XPathContext context;

            /// <summary>
            /// Set in processLeft and read in processRight to choose between endDocument,
            /// endElement or no event, so it must hold the kind of the node whose end is being
            /// processed.
            /// </summary>
            int nodeKind;

            public CopyFeed(Copy expression, ItemFeed result, XPathContext context) 
                : base(expression, result, context)
            {
                
            }

            protected internal override void processLeft(XPathContext context)
            {
                Item item = context.getContextItem();
                var expr = (Copy) getExpression();
                if (item is FleetingParentNode node)
                {
                    nodeKind = node.getNodeKind();
                    switch (nodeKind)
                    {
                        case Saxon.Hej.type.Type.ELEMENT:
                            NodeName elemName = NameOfNode.makeName(node);
                            SchemaType type;

                            // Any validation action other than PRESERVE starts the element as
                            // xs:untyped; only PRESERVE announces xs:anyType.
                            var action = expr.getValidationAction();
                            if (action != Validation.PRESERVE)
                            {
                                type = Untyped.getInstance();
                            }
                            else
                            {
                                type = AnyType.getInstance();
                            }


                            var copyNamespaces = expr.isBequeathNamespacesToChildren();
                            // When namespaces are not bequeathed to children, the startElement
                            // options carry flag value 128 instead of 0.
                            int options = copyNamespaces ? 0 : 128;

                            var preservingTypes = expr.isPreservingTypes();
                            // Unless types are preserved, next is replaced by an element validator
                            // wrapped in a ComplexContentOutputter, with the copied element's name
                            // as the top-level element. All later events for this node go through
                            // that wrapper, including the end event sent from processRight. A
                            // ValidationException raised while building it goes to dynamicError.
                            if (!preservingTypes)
                            {
                                context.getController();
                                ParseOptions pipelineOptions = new ParseOptions(expr.getValidationOptions());
                                pipelineOptions.setTopLevelElement(elemName.getStructuredQName());
                                try
                                {
                                    Receiver receiver = context.getConfiguration().getElementValidator(next, pipelineOptions, expr.getLocation());
                                    next = new ComplexContentOutputter(receiver);
                                }
                                catch (ValidationException e)
                                {
                                    dynamicError(e);
                                }
                            }

                            // A system id is assigned only if the downstream receiver has none; it
                            // comes from the copy's new base URI for this node.
                            if (next.getSystemId() == null)
                            {
                                next.setSystemId(expr.getNewBaseURI(context, node));
                            }

                            next.startElement(elemName, type, expr.getLocation(), options);

                            // This is not 100% right: it gives the right result for xsl:copy except to the extent
                            // that for template rules they are not included if the template rule doesn't use any
                            // content from the node.

                            expr.outputNamespaceNodes(next, elemName, node);

                            break;
                        case Saxon.Hej.type.Type.DOCUMENT:
                            // A document node gets a document validator whose space-stripping rule
                            // strips no elements, so whitespace text in the copy is kept.
                            if (!expr.isPreservingTypes())
                            {
                                Configuration config = context.getController().getConfiguration();
                                ParseOptions pipelineOptions = new ParseOptions(expr.getValidationOptions());
                                pipelineOptions.setSpaceStrippingRule(NoElementsSpaceStrippingRule.getInstance());
                                Receiver receiver = config.getDocumentValidator(next, node.getBaseURI(), pipelineOptions, expr.getLocation());
                                next = new ComplexContentOutputter(receiver);
                            }
                            next.startDocument(0);
                            break;
                        default:
                            // Any other node kind is copied completely here. Tail calls returned
                            // by processLeavingTail are run in a loop until none remain. Errors
                            // are given the instruction's location if they lack one and are then
                            // rethrown.
                            try
                            {
                                TailCall tc = expr.processLeavingTail(this.next, context, node);
                                while (tc != null)
                                {
                                    tc = tc.processLeavingTail();
                                }
                            }
                            catch (XPathException e)
                            {
                                e.maybeSetLocation(expr.getLocation());
                                throw;
                            }
                            break;
                    }
                }
            }

            protected internal override void processRight(XPathContext context)
            {
                try
                {
                    // The end event mirrors the start chosen in processLeft. Other node kinds were
                    // copied in full at the start, so they get no event here.
                    if (nodeKind == Saxon.Hej.type.Type.DOCUMENT)
                    {
                        next.endDocument();
                    }
                    else if (nodeKind == Saxon.Hej.type.Type.ELEMENT)
                    {
                        next.endElement();
                    }
                } catch (XPathException err)
                {
                    dynamicError(err);
                }
            }

            /// <summary>
            /// Returning null offers no receiver for the selected node's content; output comes only
            /// from processLeft and processRight.
            /// </summary>
            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                return null;
            }
        }

    }
}
