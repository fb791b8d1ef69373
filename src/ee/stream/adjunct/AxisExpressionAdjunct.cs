using System.Collections.Generic;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for an axis step. Its posture and sweep follow from the posture of the
    /// context item and the axis: downward steps from a striding node consume the input (child steps
    /// stride, descendant steps crawl), upward steps only look at nodes that are still open (they
    /// climb), and steps to siblings or to following or preceding nodes cannot be streamed. A
    /// consuming step is watched through its streaming pattern.
    /// </summary>
    public class AxisExpressionAdjunct : StreamingAdjunct
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            AxisExpression step = (AxisExpression)getExpression();
            int axis = step.getAxis();
            Posture context = contextInfo.getContextItemPosture();
            switch (context)
            {
                case Posture.GROUNDED:
                    return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
                case Posture.CLIMBING:
                    switch (axis)
                    {
                        case AxisInfo.SELF:
                        case AxisInfo.PARENT:
                        case AxisInfo.ANCESTOR:
                        case AxisInfo.ANCESTOR_OR_SELF:
                        case AxisInfo.ATTRIBUTE:
                        case AxisInfo.NAMESPACE:
                            return PostureAndSweep.CLIMBING_AND_MOTIONLESS;
                    }
                    break;
                case Posture.STRIDING:
                case Posture.CRAWLING:
                    switch (axis)
                    {
                        case AxisInfo.SELF:
                            return new PostureAndSweep(context, Sweep.MOTIONLESS);
                        case AxisInfo.ATTRIBUTE:
                        case AxisInfo.NAMESPACE:
                            return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
                        case AxisInfo.PARENT:
                        case AxisInfo.ANCESTOR:
                        case AxisInfo.ANCESTOR_OR_SELF:
                            return PostureAndSweep.CLIMBING_AND_MOTIONLESS;
                        case AxisInfo.CHILD:
                            return new PostureAndSweep(context, Sweep.CONSUMING);
                        case AxisInfo.DESCENDANT:
                        case AxisInfo.DESCENDANT_OR_SELF:
                            return new PostureAndSweep(Posture.CRAWLING, Sweep.CONSUMING);
                    }
                    break;
            }
            if (reasons != null)
            {
                reasons.Add("The " + AxisInfo.axisName[axis] + " axis cannot be used from a " +
                            context.ToString().ToLowerInvariant() + " node");
            }
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
        }

        /// <summary>
        /// The pattern matching the nodes that the step selects from the anchor (the context node):
        /// for example child::x matches an x whose parent is the anchor. Null for the axes that
        /// cannot be watched.
        /// </summary>
        public override Pattern toStreamingPattern(Saxon.Hej.Configuration config)
        {
            return stepPattern((AxisExpression)getExpression(), AnchorPattern.getInstance());
        }

        /// <summary>
        /// The pattern matching the nodes that the step selects from the nodes that the origin
        /// pattern matches: for example child::x from origin O matches an x whose parent matches O.
        /// Null for the axes that cannot be watched.
        /// </summary>
        internal static Pattern stepPattern(AxisExpression step, Pattern origin)
        {
            Pattern test = new NodeTestPattern(step.getNodeTest());
            switch (step.getAxis())
            {
                case AxisInfo.SELF:
                    return new IntersectPattern(test, origin);
                case AxisInfo.CHILD:
                case AxisInfo.ATTRIBUTE:
                case AxisInfo.NAMESPACE:
                    return new AncestorQualifiedPattern(test, origin, AxisInfo.PARENT);
                case AxisInfo.DESCENDANT:
                    return new AncestorQualifiedPattern(test, origin, AxisInfo.ANCESTOR);
                case AxisInfo.DESCENDANT_OR_SELF:
                    return new VennExpressionAdjunct.UnionPattern(
                        new IntersectPattern(test, origin),
                        new AncestorQualifiedPattern(test, origin, AxisInfo.ANCESTOR));
                default:
                    return null;
            }
        }

        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            if (!Streamability.isIncrementalPosture(Streamability.getPosture(getExpression())))
            {
                return null;
            }
            Pattern selection = StreamingPatternMaker.makeStreamingPattern(getExpression(), getConfiguration(), null);
            if (selection == null)
            {
                return base.getWatchMaker(forGrouping);
            }
            return (watchManager, @out, context) => new Trigger(selection, @out, context);
        }
    }
}
