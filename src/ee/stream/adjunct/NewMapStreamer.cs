using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Impl.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// StreamingAdjunct for the "new" map constructor format, map { expression, ...}, where all the
	/// member expressions of the map constructor are calls on map:entry
	/// </summary>
	public class NewMapStreamer : StreamingAdjunct, FeedMaker {

		/// <summary>
		/// One slot per operand, in operand order, holding null for operands that are not
		/// consuming. It is built on the first getWatchMaker call, using that call's forGrouping
		/// value.
		/// </summary>
		private Inversion[] actionInversions;

		public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<String> reasons) {
			var entries = ((SystemFunctionCall)getExpression()).getArg(0);
			// Per-entry analysis applies only to a block in which every operand is a map:entry
			// call. Anything else falls back to the default analysis.
			if (!(entries is Block)) {
				return base.computeStreamability(contextInfo, reasons);
			}
			var operanda = ((Block)entries).getOperanda();
			// An empty block constructs an empty map, which needs no input.
			if (operanda.Length == 0) {
				return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
			}
			Sweep s = Sweep.MOTIONLESS;
			PostureAndSweep r; 
			foreach (var o in operanda) {
				var child = o.getChildExpression();
				if (!child.isCallOn(typeof(MapFunctionSet.MapEntry))) {
					return base.computeStreamability(contextInfo, reasons);
				}
				PostureAndSweep ps = Streamability.getStreamability(child, contextInfo, reasons);
				// One roaming or free-ranging entry makes the whole constructor so, and the block
				// is marked the same way.
				if (ps.getPosture() == Posture.ROAMING || ps.getSweep() == Sweep.FREE_RANGING) {
					Streamability.setPostureAndSweep(entries, PostureAndSweep.ROAMING_AND_FREE_RANGING);
					return PostureAndSweep.ROAMING_AND_FREE_RANGING;
				}
				// The result is always grounded, because every entry builds a map. Its sweep is
				// the widest of the entries, so motionless plus consuming gives consuming.
				s = Streamability.wider(s, ps.getSweep());
			}
			r = new PostureAndSweep(Posture.GROUNDED, s);
			Streamability.setPostureAndSweep(entries, r);
			return r;
		}

		/// <summary>
		/// Precondition: argument 0 is a Block, which the callers test before calling.
		/// </summary>
		private /*@NotNull*/ Operand[] getChildren() {
			return ((Block)((SystemFunctionCall)getExpression()).getArg(0)).getOperanda();
		}

		/// <summary>
		/// Create the WatchMaker, which can then be used to create a Watch for this specific
		/// usage of the expression.
		/// </summary>
		/// <returns>the WatchMaker</returns>
		public override WatchMaker getWatchMaker(bool forGrouping) {
			if (!(((SystemFunctionCall)getExpression()).getArg(0) is Block)) {
				return base.getWatchMaker(forGrouping);
			}
			var operanda = getChildren();
			// Computed once and then reused, even if a later call passes a different forGrouping
			// value.
			if (actionInversions == null) {
				actionInversions = new Inversion[operanda.Length];
				for (int i = 0; i < operanda.Length; i++) {
					var action = operanda[i].getChildExpression();
					if (Streamability.getSweep(action) == Sweep.CONSUMING) {
						actionInversions[i] = Inversion.invertExpression(action, forGrouping);
					} else {
						actionInversions[i] = null;
					}
				}
			}
			return (manager, output, context) => {
				var result = new Trigger(AnchorPattern.getInstance(), new NewMapForkingFeed(
						getExpression(), this, output, context, manager), context);
				return result;

			};
		}

		/// <summary>
		/// Construct the ItemFeed, which is the target of the push events from which the expression will
		/// consume the selected items
		/// </summary>
		/// <param name="watchManager">used to manage the set of watches. Not used here</param>
		/// <param name="out">the ItemFeed for the Outputter to which the results of this function should go</param>
		/// <param name="context">the xpath evaluation context, not used here</param>
		/// <returns>the ItemFeed</returns>
		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
			return new NewMapSimpleFeed(getExpression(), @out, context);
		}


		/// <summary>
		/// ForkingFeed that assumes the map entries are constructed on separate watches
		/// but some consumeAction instruction (defined by a call to map:entry()), which
		/// is run as a SingletonWatch
		/// </summary>
		private class NewMapForkingFeed : ItemFeed {
			private readonly NewMapStreamer streamer;

			/*@Nullable*/
			private readonly WatchManager watchManager;

			/// <summary>
			/// the result map we are constructing
			/// </summary>
			private MapItem resultMap;

			internal NewMapForkingFeed(Expression exp, NewMapStreamer streamer, 
				/*@Nullable*/
				ItemFeed result, XPathContext context, /*@Nullable*/ WatchManager watchManager) : base(exp, result, context) {
				this.streamer = streamer;
				this.watchManager = watchManager;
			}


			public override void open(Terminator terminator) {
				base.open(terminator);
				resultMap = new ImmMap();
				var operanda = streamer.getChildren();
				for (int i = 0; i < operanda.Length; i++) {
					var operand = operanda[i];
					var child = operand.getChildExpression();
					if (Streamability.getSweep(child) == Sweep.CONSUMING) {
						var actionFeed = new SingleProngFeed(getExpression(),
								getResultFeed(), getContext(), this);
						// The slot is non-null here because the same sweep test decided which
						// inversions were built.
						var watch = streamer.actionInversions[i].getWatch(watchManager, actionFeed, getContext());

						// Need verify=true because it's possible that the same user expression appears twice
						watchManager.addWatch(watch, true);
					} else {
						// Non-consuming entries are evaluated at open. A key repeated among them
						// raises XTDE3365.
						var n = (MapItem)child.evaluateItem(getContext());
						foreach (var pair in n.keyValuePairs()) {
							var key = pair.key;
							var value = pair.value;
							if (resultMap.get(key) != null) {
								var err = new XPathException(
									"Duplicate key value in map: " + Err.depict(key), "XTDE3365");
								dynamicError(err);
							} else {
								resultMap = resultMap.addEntry(key, value);
							}
						}
					}
				}
			}


			/// <summary>
			/// Returning null means element nodes are not processed by this feed, because entries
			/// arrive only through the prongs.
			/// </summary>
			public override Receiver/*@Nullable*/ startSelectedParentNode(FleetingParentNode node,
					Location locationId) {
				// we are only interested in constructing entries, so ignore element nodes
				return null;
			}

			/// <summary>
			/// Items never arrive directly. Each consuming entry delivers its map through its own
			/// SingleProngFeed.
			/// </summary>
			public override void append(Item item) {
				throw new UnsupportedOperationException();
			}

			/// <summary>
			/// The map is written once, at close, after every prong has contributed, and only when
			/// no prong has failed.
			/// </summary>
			public override void close() {
				if (!hasFailed()) {
					Outputter output = getNextOutputter();
					output.append(resultMap);
					output.close();
				}
				resultMap = null;
			}


			/// <summary>
			/// This relies on get returning null for an absent key.
			/// </summary>
			public bool containsKey(AtomicValue key) {
				return resultMap.get(key) != null;
			}

			public void addEntry(AtomicValue key, GroundedValue value) {
				resultMap = resultMap.addEntry(key, value);
			}
		}


		/// <summary>
		/// ItemFeed in the case the {@link NewMapStreamer} uses a forked consumption of the
		/// members of a map constructor. This class determines whether or not items pushed on
		/// the watch, are allowed to be added to the overall map, or are affect the set
		/// of keys already seen by other "prongs" of the Map construction
		/// </summary>
		private class SingleProngFeed : ItemFeed {

			private readonly NewMapForkingFeed forkingFeed;

			public SingleProngFeed(Expression expression, ItemFeed output,
					XPathContext context, NewMapForkingFeed forkingFeed) : base(expression, output, context) {
				this.forkingFeed = forkingFeed;
			}


			/// <summary>
			/// The forking feed owns the lifecycle, so a prong does nothing at open or at close.
			/// </summary>
			public override void open(Terminator terminator) {
				// no-op
			}


			public override void append(Item item) {
				var entry = (MapItem)item;
				foreach (var pair in entry.keyValuePairs()) {
					var key = pair.key;
					var value = (GroundedValue)pair.value;
					// Keys are checked against entries from every prong and every eagerly
					// evaluated entry. A repeat raises XTDE3365.
					if (forkingFeed.containsKey(key)) {
						var err = new XPathException(
							"Duplicate key value in map: " + Err.depict(key), "XTDE3365");
						dynamicError(err);
					} else {
						forkingFeed.addEntry(key, value);
					}
				}
			}

			public override void close() {
				// no-op
			}


			/// <summary>
			/// A failure in any prong marks the forking feed as failed, which suppresses the whole
			/// map at close.
			/// </summary>
			public override void setHasFailed() {
				forkingFeed.setHasFailed();
			}
		}


		/// <summary>
		/// Simple streaming feed used when the {@link NewMapStreamer} has determined
		/// that a simple consumption loop over the constructor operands can be used,
		/// without forking the consumption operation into multi-threads or
		/// watches
		/// </summary>
		private class NewMapSimpleFeed : ItemFeed {
            /// <summary>
            /// The map being constructed. An entry whose key is already present is reported
            /// as a duplicate-key error.
            /// </summary>

			internal ImmMap resultMap = null;

			internal NewMapSimpleFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context) {
			}


			public override void open(Terminator terminator) {
				base.open(terminator);
				resultMap = new ImmMap();
			}

			public override void append(Item item) {
				if (item is MapItem) {
					foreach (var pair in ((MapItem)item).keyValuePairs()) {
						// initialPut returns true when the key is already present, and that is
						// reported as a duplicate-key error.
						bool warned = resultMap.initialPut(pair.key, pair.value);
						if (warned) {
							var err = new XPathException("Duplicate key value in map: " + Err.depict(pair.key), "XTDE3365");
							dynamicError(err);
						}
					}
				} else {
					// Every operand item must be a map. Any other item is type error XPTY0004.
					var err = new XPathException("Argument to map constructor contains an item that is not a map", "XPTY0004");
					err.setIsTypeError(true);
					dynamicError(err);
				}
			}

			/// <summary>
			/// Nothing is written after a failure. The map is cleared either way.
			/// </summary>
			public override void close() {
				if (!hasFailed()) {
					Outputter output = getNextOutputter();
					output.append(resultMap);
					output.close();
				}
				resultMap = null;
			}
		}
	}
}
