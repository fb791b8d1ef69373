using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.om;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
	/// Streaming support for current-merge-group()
	/// </summary>
	public class CurrentMergeGroupStreamer : TransmissionAdjunct
    {

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            // Here we could have both MOTIONLESS and GROUNDED but we don't handle this currently
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }

        public override Saxon.Hej.pattern.Pattern toStreamingPattern(Saxon.Hej.Configuration config)
        {
            // cannot use current-merge-group() with free-ranging input, so we can safely make up
            // the .[current-merge-group()] to test it by calling the first item in the sequence
            // an anchor node
            return AnchorPattern.getInstance();
        }


    public override Saxon.Eej.ee.stream.watch.Trigger makeTransmissionFlow(Saxon.Eej.ee.stream.watch.WatchManager watchManager, Expression selection, ItemFeed output, XPathContext actionContext)
    {
        return new Saxon.Eej.ee.stream.watch.Trigger(AnchorPattern.getInstance(), makeItemFeed(watchManager, output, actionContext), actionContext);
    }



    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
        {


            // Only a grounded use needs the items collected first; otherwise items pass straight
            // through.
            if (Saxon.Eej.ee.stream.Streamability.getPosture(getExpression()) == Saxon.Eej.ee.stream.Posture.GROUNDED)
            {
                return new GroupingFeed(output, context);
            }
            else
            {
                return output;
            }
        }

        private class GroupingFeed : ItemFeed
    {
        IList<Item> group;

        public GroupingFeed(ItemFeed output, XPathContext context) : base(output, context)
        {
        }

        /// <summary>
        /// Nothing is sent to the result feed here; it is opened only in close.
        /// </summary>
        public override void open(Saxon.Eej.ee.stream.watch.Terminator terminator)
        {
            group = new List<Item>();
        }

        public override void append(Item item)
        {
            group.Add(item);
        }

        public override void close()
        {
            getResultFeed().open(getTerminator());
            // Every item of the group is emitted in order.
            foreach (Item item in group)
            {
                getNextOutputter().append(item);
            }
            getNextOutputter().close();
        }
    }
}
}
