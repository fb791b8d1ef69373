using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// StreamingAdjunct for Literal expressions, doubling up as the FeedMaker for literals
	/// </summary>
	public class LiteralAdjunct : StreamingAdjunct,  FeedMaker {

        /**
    	 * Determine whether the expression can be streamed
    	 * @param contextInfo information about the context item
    	 * @param reasons       if the result is UNCLEAR, a diagnostic explanation
    	 * @return the computed streamability
    	 */

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons)
        {
            // A literal reads nothing from the streamed input, so it is grounded and motionless
            // whatever the context item is.
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }

        public override Saxon.Hej.pattern.Pattern toStreamingPattern(Configuration config)
        {
            // An empty-sequence literal is given a node test on the error type, so its pattern
            // matches no node.
            if (Literal.isEmptySequence((Literal)getExpression()))
            {
                return new Saxon.Hej.pattern.NodeTestPattern(Saxon.Hej.type.ErrorType.getInstance());
            }
            else
            {
                return base.toStreamingPattern(config);
            }
        }

        /*@Nullable*/
        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed result, XPathContext context) {
			return new LiteralItemFeed(getExpression(), result, context);
		}

		/**
		 * An ItemFeed to which items can be streamed
		 */


		public class LiteralItemFeed : ItemFeed {

			internal LiteralItemFeed(Expression exp, ItemFeed result, XPathContext context)
				: base(exp, result, context) {
			}


			public override void open(Terminator terminator) {
				base.open(terminator);
				Outputter out0 = getNextOutputter();
				// The whole value is written at open, before any input arrives. An empty sequence
				// writes nothing, and a single item is appended directly without building an
				// iterator.
				if (!Literal.isEmptySequence(getExpression())) {
					GroundedValue value = ((Literal)getExpression()).getGroundedValue();
					if (value is Item) {
						out0.append((Item) value);
					} else {
						ItemFeed.processItems(value.iterate(), out0);
					}
				}
			}

			/// <summary>
			/// Pushed items are ignored because the literal's result never depends on the stream.
			/// </summary>
			public override void append(Item item) {
			}
		}

	}
}
