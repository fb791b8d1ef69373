using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans;


namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// A StreamingAdjunct for a user-defined function call. This handles the case where the number of arguments
    /// in the call is known statically. In the case of a UserFunctionCall that has not yet been typed, where there
    /// is a wrapper of type NamedFunctionRef, or where the function is called using apply-templates, there
    /// are special adjuncts, not this one.
    /// </summary>
    public class UserFunctionCallAdjunct : StreamingAdjunct, FeedMaker
    {
        /// <summary>
        /// Compute the static posture and sweep
        /// </summary>
        /// <param name="contextInfo">Information about the context item</param>
        /// <param name="reasons">If non-null, this is used to supply a list of reasons why
        /// a PostureAndSweep of FREE_RANGING is the result. Note that this implies that the expression
        /// is not streamable, but it may nevertheless be possible to stream some parts of it (other
        /// subexpressions). FREE_RANGING can be supplied as the reasons argument to obtain feedback</param>
        /// <returns>the posture and sweep</returns>
        /// <exception cref="XPathException"></exception>
        public override PostureAndSweep computeStreamability(
            ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            // A scratch list is used when the caller wants no reasons, so the switch below can
            // always add to it without a null check.
            if (reasons == null)
            {
                reasons = new List<string>();
            }

            UserFunctionCall exp = (UserFunctionCall)getExpression();
            UserFunction function = exp.getFunction();
            FunctionStreamability streamability = function.getDeclaredStreamability();
            // The operands are copied because their usages are changed for this analysis only, and
            // the expression's own operands must stay as they are.
            Operand[] operands = exp.getOperanda().copy();

            // Every argument after the first takes the usage implied by its declared type. The
            // first argument's usage depends on the function's declared streamability, which the
            // switch decides.
            for (int i = 1; i < operands.Length; i++)
            {
                operands[i].setUsage(Operand.typeDeterminedUsage(function.getArgumentType(i).getPrimaryType()));
            }

            switch (streamability.innerEnumValue)
            {
                // An unclassified or absorbing function is not analysed through this path.
                // Reaching these cases breaks an internal assumption.
                case FunctionStreamability.InnerEnum.UNCLASSIFIED:
                    throw new AssertionError();
                case FunctionStreamability.InnerEnum.ABSORBING:
                    throw new AssertionError();
                case FunctionStreamability.InnerEnum.ASCENT:
                    operands[0].setUsage(OperandUsage.INSPECTION);
                    PostureAndSweep ins = Streamability.generalStreamabilityRules(
                        exp, Arrays.asList(operands), contextInfo, reasons);
                    // An ascent function may only look upward from its first argument. Any roaming
                    // posture or any movement through the stream makes the whole call not
                    // streamable.
                    if (ins.getPosture() == Posture.ROAMING || ins.getSweep() != Sweep.MOTIONLESS)
                    {
                        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                    }

                    // A grounded argument keeps the call grounded. Otherwise the result climbs
                    // (ancestor nodes) without consuming input.
                    return ins.getPosture() == Posture.GROUNDED
                        ? PostureAndSweep.GROUNDED_AND_MOTIONLESS
                        : new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);

                case FunctionStreamability.InnerEnum.FILTER:
                    operands[0].setUsage(OperandUsage.TRANSMISSION);
                    return Streamability.generalStreamabilityRules(exp, Arrays.asList(operands), contextInfo, reasons);


                case FunctionStreamability.InnerEnum.INSPECTION:
                    operands[0].setUsage(OperandUsage.INSPECTION);
                    return Streamability.generalStreamabilityRules(exp, Arrays.asList(operands), contextInfo, reasons);


                // Shallow-descent functions are not expected on this path.
                case FunctionStreamability.InnerEnum.SHALLOW_DESCENT:
                    throw new AssertionError();

                default:
                    // Any remaining category, such as deep descent, is reported as unsupported and
                    // treated as not streamable.
                    reasons.Add("Saxon 9.8 does not implement streamability = " + streamability);
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
        }

        /**
         * Method, defined in each subclass, to construct the ItemFeed that receives a notification that the streamed
         * input matches the specified pattern, and then feeds events corresponding to one or more item in that input
         * through a pipeline of events that represent the result of the function call, leading to a downstream ItemFeed.
         *
         * @param watchManager a data structure representing all the watched events for the enclosing stylesheet
         *                     or query; the construction of this ItemFeed needs to register a watch using
         *                     one of the getWatch methods of <c>WatchManager</c>
         * @param outputItemFeed  pipeline to which the results of the function call should be written
         * @param context      XPath dynamic context
         * @return an ItemFeed that consumes the events resulting from the triggered event, evaluates
         * the function call and writes the results to the downstream ItemFeed.
         * @throws XPathException if any failure occurs; this will normally be annotated with the location
         *                        of the expression that failed.
         */
        public ItemFeed makeItemFeed(
                WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context) {
            FunctionStreamability streamability = 
                ((UserFunctionCall) getExpression()).getTargetFunction(context).getDeclaredStreamability();
            // An unclassified target function is not expected here.
            if (streamability == FunctionStreamability.UNCLASSIFIED)
            {
                throw new AssertionError();
            }

            // Every classified streamability ends in this error, so this feed maker never produces
            // a feed.
            throw new XPathException("Streamed calls on functions with streamability = " + streamability +
                                     " are currently not supported", "SXST0062");
        }

        /// <summary>
        /// Returning null means no watch is registered for this call, so it never triggers streamed
        /// transmission.
        /// </summary>
        public override WatchMaker getWatchMaker(bool forGrouping) {
		    return null;
	    }
    }
}
