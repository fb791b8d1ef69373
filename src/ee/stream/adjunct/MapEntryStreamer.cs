/*
 * Streams the second argument of map-entry(). Its items are buffered as they arrive, and when the
 * feed closes the key is evaluated from the first argument. A single-entry map holding the
 * buffered sequence is then sent downstream. Every other argument uses the default feed maker.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Impl.DataModel;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// StreamingAdjunct for the map-entry() function
	/// </summary>
	public class MapEntryStreamer : StreamingAdjunct, FeedMaker {
		public override FeedMaker getFeedMaker(int arg) {
			if (arg != 1) {
				return getDefaultFeedMaker(arg);
			}
			return this;
		}

		/*@Nullable*/
		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed result, XPathContext context) {
			return new MapEntryFeed(getExpression(), result, context);
		}

		private class MapEntryFeed : ItemFeed {
			
			/// <summary>
			/// Items of the value argument received since the last open(); each open() starts a
			/// fresh list.
			/// </summary>
			internal IList<Item> value;
            
            public MapEntryFeed(Expression exp, ItemFeed result, XPathContext context)
				                 : base(exp, result, context) { }

			public override void open(Terminator terminator) {
				base.open(terminator);
				value = new List<Item>();
			}

			public override void append(Item item) {
				value.Add(item);
			}

			public override void close() {
				// The key argument is not streamed: it is evaluated in full against the feed's
				// context only at close time.
				AtomicValue key = (AtomicValue)((SystemFunctionCall)getExpression()).getArg(0).evaluateItem(getContext());
				GroundedValue val = SequenceExtent.makeSequenceExtent(value);

				ImmMap map = ImmMap.singleton(key, val);
				getNextOutputter().append(map);
				getNextOutputter().close();
			}

		}

	}
}
