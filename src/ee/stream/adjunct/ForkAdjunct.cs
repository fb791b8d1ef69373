/*
 * Builds a watch maker for xsl:fork in which each operand becomes a prong writing into its own
 * ProngFeed, and a Join shared by all prongs collects each prong's items in a list indexed by
 * prong number. Consuming prongs are inverted into triggers: the first trigger is returned to the
 * caller and the rest are registered with the watch manager. Non-consuming prongs are evaluated in
 * full at once. When the last prong closes, the Join flushes the lists in prong order and closes
 * the output.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:fork: each prong reads the same input in the same pass, through its
    /// own watch. The results of each prong are kept apart, and when every prong has finished they are
    /// sent on in the order of the prongs.
    /// </summary>
    public class ForkAdjunct : StreamingAdjunct
    {
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            List<Expression> prongs = new List<Expression>();
            foreach (Operand o in getExpression().operands())
            {
                prongs.Add(o.getChildExpression());
            }
            // The prong list is gathered once, when the watch maker is made, but each call of this
            // lambda creates a fresh Join, so results are not shared between uses.
            return (watchManager, @out, context) =>
            {
                @out.open(new Terminator());
                Join join = new Join(@out, prongs.Count);
                Trigger returned = null;
                for (int i = 0; i < prongs.Count; i++)
                {
                    ProngFeed prongOut = new ProngFeed(join, i, @out, context);
                    if (Streamability.getSweep(prongs[i]) == Sweep.CONSUMING)
                    {
                        Trigger trigger = Inversion.invertExpression(prongs[i], forGrouping).getWatch(watchManager, prongOut, context);
                        // Only one trigger can be returned, so the first consuming prong's trigger
                        // becomes the result and every later one is added to the watch manager
                        // directly.
                        if (returned == null)
                        {
                            returned = trigger;
                        }
                        else
                        {
                            watchManager.addWatch(trigger, true);
                        }
                    }
                    else
                    {
                        // A non-consuming prong is evaluated completely here. ProngFeed.open
                        // ignores its argument, so null is acceptable, and the close call counts
                        // this prong as finished with the Join.
                        prongOut.open(null);
                        ItemFeed.processItems(prongs[i].iterate(context), prongOut);
                        prongOut.close();
                    }
                }
                // When no prong consumes input, this fallback still gives the caller a trigger. By
                // then every prong has already reported to the Join.
                return returned ?? new Trigger(new NodeTestPattern(ErrorType.getInstance()),
                    new FilteringFeed(watchManager, @out, context, FilteringFeed.OpaqueFilter), context);
            };
        }

        /// <summary>Holds the results of the prongs until all of them have finished.</summary>
        private sealed class Join
        {
            private readonly ItemFeed output;
            private readonly List<Item>[] results;
            private int finished;

            public Join(ItemFeed output, int prongs)
            {
                this.output = output;
                results = new List<Item>[prongs];
                for (int i = 0; i < prongs; i++)
                {
                    results[i] = new List<Item>();
                }
            }

            public void add(int prong, Item item)
            {
                results[prong].Add(item);
            }

            public void finish()
            {
                // Output waits until every prong has reported. For example, with three prongs the
                // third call to finish() appends all of prong 0's items, then prong 1's, then
                // prong 2's, and closes the output.
                if (++finished == results.Length)
                {
                    foreach (List<Item> result in results)
                    {
                        foreach (Item item in result)
                        {
                            output.append(item);
                        }
                    }
                    output.close();
                }
            }
        }

        /// <summary>The destination of one prong: collects its results (building any nodes) for the join.</summary>
        private sealed class ProngFeed : GroundedItemFeed
        {
            private readonly Join join;
            private readonly int prong;
            /// <summary>
            /// Ensures that repeated close calls on one prong count only once toward the Join's
            /// total.
            /// </summary>
            private bool finished;

            public ProngFeed(Join join, int prong, ItemFeed output, XPathContext context) : base(output, context)
            {
                this.join = join;
                this.prong = prong;
            }

            public override void open(Terminator terminator)
            {
            }

            public override void append(Item item)
            {
                join.add(prong, item);
            }

            public override void close()
            {
                if (!finished)
                {
                    finished = true;
                    join.finish();
                }
            }
        }
    }
}
