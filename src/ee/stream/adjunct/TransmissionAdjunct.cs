using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Specialist implementation of FeedMaker that is used by expressions that do not
    /// have a sequence result (or for which we are not interested in exposing a sequence
    /// result).
    /// </summary>
    /// <remarks>
    /// The <c>makeWatchManager()</c> method typically creates a trigger which watches for
    /// a pattern match, and then uses the <c>makeTransmissionFlow()</c> method to
    /// construct an <c>ItemFeed</c> which consumes the event to which the watch was attached.
    /// There are separate specializations of <c>makeTransmissionFlow</c> to determine
    /// the underlying <c>ItemFeed</c> to which the event is transmitted. There are also
    /// some special implementations of the <c>makeWatchManager()</c> method to handle a few
    /// special cases.
    /// </remarks>

    public abstract class TransmissionAdjunct : StreamingAdjunct, FeedMaker {

        /**
         * Method inherited from the FeedMaker interface. This method constructs a WatchManager
         * (that is, a data structure containing a nested collection of triggers). This
         * also constructs the initial ItemFeed (pipeline) which receives notifications
         * from the triggers, and which performs the actual processing when these events
         * are triggered. This is the mechanism by which a single document walk can actuate
         * events in different expressions.
         *
         * @param forGrouping if this event is to be used for grouping, not for normal processing
         * @return the constructed WatchManager; or null if input streaming is not active
         */

        // Note that the framework manages the cases where the rule decreed GROUNDED, which means
        // there are no watches outstanding, and the rule decreed FREE_RANGING, which
        // causes the document to be inhaled. We only need to take action here in the cases
        // where a comfy watch is in place.


        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            // Only an incremental posture (one that follows the input as it streams) gets a watch.
            // Grounded and free-ranging cases are handled by the framework, so they fall through
            // to null here.
            if (Streamability.isIncrementalPosture(Streamability.getPosture(getExpression())))
            {
                // The delegate is evaluated lazily, so the expression and context are read when
                // the watch manager builds the pipeline, not when the maker is created.
                return new WatchMaker((WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context) =>
                {
                    return makeTransmissionFlow(watchManager, getExpression(), outputItemFeed, context);
                });
            }
            else
            {
                return null;
            }
        }

        /**
         * Construct a flow of events comprising a trigger that detects all items in the streamed input
         * that match the specified pattern, and feeds them to a downstream item feed. For example
         * <code>filter(.//item)</code>
         * @param exp the original expression
         * @param out the item feed to which the results should be sent
         * @param context the XPath evaluation context
         * @return the trigger that will cause evaluation of the expression to be actuated
         * @throws XPathException if any failure occurs, e.g. the expression is not feedable,
         *                        or we are unable to construct a streamable item feed
         */

        /**
         * Construct the flow that applies from the point where the focus (event) is triggered
         * until its properties are actually used.
         *
         * @param exp         the expression that emits the event; used as the downstream
         *                    pipeline for transmissions and for setting as context for new triggers
         * @param outputter           the receiver that handles the result of exp. Must not be null; use a
         *                    Discarder if output is to be ignored.
         */

        public virtual Trigger makeTransmissionFlow(WatchManager watchManager, Expression exp,
                ItemFeed outputItemFeed, XPathContext context)
        {
            // The input selector is the operand whose items are fed downstream. A consuming
            // operand that shares the parent's focus takes priority, because it is the one that
            // actually moves through the stream.
            Expression inputSelector = null;
            foreach (Operand o in exp.operands())
            {
                if (Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING
                        && o.hasSameFocus())
                {
                    inputSelector = o.getChildExpression();
                    break;
                }
            }

            // If no operand is consuming, fall back to a same-focus operand declared as a
            // transmission. This covers operands that pass items through without being classified
            // as consuming.
            if (inputSelector == null)
            {
                foreach (Operand o in exp.operands())
                {
                    if (o.hasSameFocus() && o.getUsage() == OperandUsage.TRANSMISSION)
                    {
                        inputSelector = o.getChildExpression();
                        break;
                    }
                }
            }

            Pattern pattern = null;
            // With no selectable operand, a step applied to a function parameter can still be
            // watched. The axis is turned into a pattern anchored at the parameter's node.
            if (inputSelector == null && exp is SimpleStepExpression)
            {
                // Special case for upwards/downwards axes

                SimpleStepExpression s = (SimpleStepExpression)exp;
                Expression lhs = s.getLhsExpression();
                if (lhs is LocalVariableReference &&
                        ((LocalVariableReference)lhs).getBinding() is UserFunctionParameter)
                {
                    AxisExpression rhs = (AxisExpression)s.getRhsExpression();
                    int axis = rhs.getAxis();
                    switch (axis)
                    {
                        // A step such as $p/x becomes the pattern "x whose parent is the anchor".
                        case AxisInfo.CHILD:
                            pattern = new AncestorQualifiedPattern(new NodeTestPattern(rhs.getNodeTest()),
                                    AnchorPattern.getInstance(), AxisInfo.PARENT);
                            break;
                        // A step such as $p//x becomes the pattern "x with the anchor among its
                        // ancestors". Any other axis leaves the pattern null, which leads to the
                        // error below.
                        case AxisInfo.DESCENDANT:
                            pattern = new AncestorQualifiedPattern(new NodeTestPattern(rhs.getNodeTest()),
                                                                   AnchorPattern.getInstance(), AxisInfo.ANCESTOR);
                            break;
                        default:
                            break;
                    }
                }
            }


            // There is neither an operand nor a pattern to watch, so no trigger can be built, and
            // this is reported as a static streaming error.
            if (inputSelector == null && pattern == null)
            {
                throw new XPathException("No transmission watch for " + exp.toShortString(),
                            "SXST0067", exp.getLocation());
            }

            if (inputSelector != null && pattern == null)
            {
                // The streaming pattern is derived from the selector only when the special case
                // above did not already supply one.
                pattern = Streamability.toStreamingPattern(inputSelector, context.getConfiguration());
            }

            // The feed is built before the trigger, so the trigger or the nested flow receives
            // this adjunct's processing stage as its downstream.
            ItemFeed outputter = makeItemFeed(watchManager, outputItemFeed, context);

            if (pattern != null) {

                return new Trigger(pattern, outputter, context);
            } else {

		// Without a pattern, the selector's own adjunct is asked to build the flow. Its output
		// goes into this adjunct's feed, so the chain nests one transmission inside another.
		StreamingAdjunct adjunct = StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), inputSelector);
                // Only transmission adjuncts can extend the chain. Any other kind has no
                // makeTransmissionFlow, so the call fails with the same error code.
                if (adjunct is TransmissionAdjunct) {
                    return ((TransmissionAdjunct)adjunct).makeTransmissionFlow(watchManager, inputSelector, outputter, context);

                } else {
                    throw new XPathException("No transmission filter available for " + inputSelector.toShortString(),
                                "SXST0067", exp.getLocation());

                }
            }
        }

        /**
         * Method, defined in each subclass, to construct the ItemFeed that receives a notification that the streamed
         * input matches the specified pattern, consumes all the input that makes up the event, and
         * generates output representing the results of the function call. The <code>outputItemFeed</code>
         * argument is used to construct the downstream ItemFeed, which represents what happens to the
         * results of the function call.
         *
         * @param watchManager a data structure representing all the watched events for the enclosing stylesheet
         *                     or query; the construction of this ItemFeed needs to register a watch using
         *                     one of the getWatch methods of <code>WatchManager</code>
         * @param outputItemFeed  pipeline to which the results of the function call should be written
         * @param context      XPath dynamic context
         * @return an ItemFeed that implements the streaming transmission semantics of the particular function
         * call, namely trigger it when the function call is dispatched, consume all the input for the event,
         * and repair the state of the input ItemFeed on completion.
         * @throws XPathException thrown if anything goes wrong. The exception will normally
         *                        be annotated with information about the location of the expression being evaluated.
         */

        public abstract ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context);
    }
}
