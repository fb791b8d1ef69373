using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using XPathException = Saxon.Hej.trans.XPathException;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Abstract class containing common methods for the streaming adjuncts for instanceof, item-type, atomic.type, and type-annotation,
	/// all of which use an operand with Inspection usage to perform the required examination of the input.
	/// </summary>
	public abstract class InspectionAdjunct : StreamingAdjunct
    {

        /// <summary>
        /// The first operand whose sweep is consuming is taken as the one being inspected. If none
        /// is consuming, that is an error, because this adjunct expects one.
        /// </summary>
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            Operand inspectionOperand = null;
            foreach (Operand o in getExpression().operands())
            {
                if (Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING)
                {
                    inspectionOperand = o;
                    break;
                }
            }
            if (inspectionOperand == null)
            {
                throw new XPathException("No consuming operand found");
            }

            // Only a striding or crawling (incremental) posture can be inspected as it streams
            // past. For any other posture this returns null, which tells the caller the expression
            // cannot be streamed here.
            Expression select = inspectionOperand.getChildExpression();
            if (Streamability.isIncrementalPosture(Streamability.getPosture(select)))
            {
                return getInspectionWatchMaker(getExpression(), select, forGrouping);
            }
            else
            {
                return null; // unable to stream
            }
        }

        /// <summary>
        /// Get a watch maker for the expression, where those items in the input that have the same nesting
        /// level as the document node or context node are fed into an item feed to analyze whether they match the
        /// instance of criteria, and to base bail-out decisions on that basis. Other nodes are not evaluated and are not
        /// passed to the next feed.
        /// </summary>
        /// @param parent the parent expression, which supplies the child selected by the select expression, and which consumes
        ///                the boolean result of the instance of test.
        /// @param select either the parent itself, or its selection operand
        /// @param forGrouping the return value is used for grouping 
        /// @return a watch maker for the inspection process
        protected internal WatchMaker getInspectionWatchMaker(Expression parent, Expression select, bool forGrouping)
        {
            // When the select can be expressed as a pattern, a Trigger feeds the matching nodes
            // straight into the inspection feed. Otherwise the select's own watch maker delivers
            // its items to that feed.
            Pattern selection = Streamability.toStreamingPattern(select, getConfiguration());
            FeedMaker feedMaker = getFeedMaker(0);
            if (selection != null)
            {
                return (watchManager, @out, context) => {
                    ItemFeed result = feedMaker.makeItemFeed(watchManager, @out, context);
                    return new Trigger(selection, result, context);
                };
            }
            else
            {
                StreamingAdjunct sa = makeStreamingAdjunct(getConfiguration(), select);
                WatchMaker selectWM = sa.getWatchMaker(forGrouping);
                // A select that gives neither a pattern nor a watch maker cannot be streamed, so
                // this fails at compile time and not later during the run.
                if (selectWM == null)
                {
                    throw new XPathException("No watch found for " + select.toShortString());
                }

                return (watchManager, @out, context) => {
                    ItemFeed result = feedMaker.makeItemFeed(watchManager, @out, context);
                    return selectWM(watchManager, result, context);
                };
            }
        }
	}

}
