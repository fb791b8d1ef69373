/*
 * Streams the first argument of min() and max() by comparing each atomic item with the current
 * winner as it arrives, so only one value is kept. open() resets all state; append() converts and
 * checks each item and builds the comparer when first needed; close() applies numeric promotion
 * and emits the winner.
 */
using System;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// StreamingAdjunct for the min() and max() functions
	/// </summary>
	public class MinimaxStreamer : StreamingAdjunct, FeedMaker {

		/// <summary>
		/// Only argument 0, the input sequence, is consumed here; a collation argument, for
		/// instance, goes to the default feed maker.
		/// </summary>
		public override FeedMaker getFeedMaker(int arg) {
			if (arg != 0) {
				return getDefaultFeedMaker(arg);
			}
			return this;
		}


		/*@Nullable*/
		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed result, XPathContext context) {
			return new MinimaxFeed(getExpression(), result, context);
		}

		private class MinimaxFeed : AtomicItemFeed {

			/// <summary>
			/// Current winner. Because the comparer is reversed for max(), this holds the largest
			/// value in that case.
			/// </summary>
			private AtomicValue min;
			private AtomicComparer atomicComparer;
			/// <summary>
			/// foundDouble and foundFloat record whether any input was (or became) xs:double or
			/// xs:float, so close() can promote the winner to that type.
			/// </summary>
			private bool foundDouble = false;
			private bool foundFloat = false;
			private bool foundNaN = false;
			/// <summary>
			/// Running common supertype of all accepted items, e.g. xs:integer 1 and xs:decimal 2.5
			/// give xs:decimal, so close() converts the winner 1 to xs:decimal.
			/// </summary>
			private AtomicType lowestCommonSuperType;
			private bool ignoreNaN = false;

            public MinimaxFeed(Expression expr, ItemFeed result, XPathContext context)
				                 : base(expr, result, context) { }

			public override void open(Terminator terminator) {
				SystemFunctionCall s = (SystemFunctionCall)getExpression();
				SystemFunction f = s.getTargetFunction();
				ignoreNaN = f is Minimax && ((Minimax)s.getTargetFunction()).isIgnoreNaN();
				min = null;
				foundDouble = false;
				foundFloat = false;
				foundNaN = false;
				lowestCommonSuperType = null;
				getResultFeed().open(terminator);
            }

			public override void append(Item item) {
				// After a dynamic error has been raised, later items are ignored.
				if (!hasFailed()) {
					AtomicValue next = (AtomicValue)item;
					var th = (TypeHierarchy)getContext().getConfiguration().getTypeHierarchy();
					if (next.isUntypedAtomic()) {
						try {
							// Untyped atomic input is treated as a number, e.g. "3" becomes the
							// double 3.0e0, which also forces a double result in close().
							next = new DoubleValue(getContext().getConfiguration().getConversionRules().getStringToDoubleConverter().stringToNumber(next.getUnicodeStringValue()));
							foundDouble = true;
						} catch (NumberFormatException) {
							var err = new XPathException("Failure converting " + Err.wrap(next.getUnicodeStringValue()) + " to a number");
							err.setErrorCode("FORG0001");
							err.setXPathContext(getContext());
							dynamicError(err);
							return;
						}
					} else if (next is DoubleValue) {
						foundDouble = true;
					} else if (next is FloatValue) {
						foundFloat = true;
					}
					// With ignoreNaN set, NaN items are dropped entirely; otherwise they stay in
					// the comparison, but close() replaces the result with NaN.
					if (next.isNaN()) {
						if (ignoreNaN) {
							return;
						} else {
							foundNaN = true;
						}
					} else if (!next.getPrimitiveType().isOrdered(false)) {
						var err = new XPathException("Type " + next.getPrimitiveType()?.ToString() + " is not an ordered type");
						err.setErrorCode("FORG0006");
						err.setIsTypeError(true);
						err.setXPathContext(getContext());
						dynamicError(err);
						return;
					}
					// The first accepted item wins without comparison, so a single-item input
					// never needs a comparer or collation.
					if (min == null) {
						min = next;
                        lowestCommonSuperType = (AtomicType) next.getItemType();
                        return;
					}
					// The comparer is built once. For a non-Minimax target the collation comes
					// from the last argument and max is chosen by the function's local name.
					if (atomicComparer == null) {
						SystemFunctionCall s = (SystemFunctionCall)getExpression();
						var f = s.getTargetFunction();
						bool negate = false;
						if (f is Minimax) {
							atomicComparer = ((Minimax)f).getAtomicComparer(getContext());
							negate = f is Minimax.Max;
						} else {
                            string collationName = s.getArg(s.getArity() - 1).evaluateAsString(getContext()).ToString();
							var collation = getContext().getConfiguration().getCollation(collationName);
							if (collation == null) {
								dynamicError(new XPathException("Unknown collation " + collationName, "FOCH0002"));
							}
							atomicComparer = new GenericAtomicComparer(collation, getContext());
							negate = f.getFunctionName().getLocalPart().Equals("max");
						}
						// Reversing the order lets the single "< 0" test below pick the maximum
						// for max().
						if (negate) {
							atomicComparer = new DescendingComparer(atomicComparer);
						}
					}
					lowestCommonSuperType = (AtomicType )Saxon.Hej.type.Type.getCommonSuperType(lowestCommonSuperType, next.getItemType(), th);
					try {
						// Strict less-than keeps the earlier item when two values compare equal.
						if (atomicComparer.compareAtomicValues(next, min) < 0) {
							min = next;
						}
					} catch (XPathException e) {
						dynamicError(e);
					} catch (InvalidCastException) {
						var err = new XPathException("Cannot compare " + min.getItemType()?.ToString() + " with " + next.getItemType()?.ToString());
						err.setErrorCode("FORG0006");
						err.setIsTypeError(true);
						err.setXPathContext(getContext());
						dynamicError(err);
					}
				}
			}

			public override void close() {
				if (!hasFailed()) {
					// Empty input leaves min null, so nothing is appended, but the outputter is
					// still closed.
					if (min != null) {
						if (foundNaN) {
							min = FloatValue.NaN;
						}
						ConversionRules rules = getContext().getConfiguration().getConversionRules();
						// Promotion: for example, min(1, 2.0e0) picks integer 1, and because a
						// double was seen it is emitted as 1.0e0.
						if (foundDouble) {
							if (!(min is DoubleValue)) {
								min = Converter.convert(min, BuiltInAtomicType.DOUBLE, rules);
							}
						} else if (foundFloat) {
							if (!(min is FloatValue)) {
								min = Converter.convert(min, BuiltInAtomicType.FLOAT, rules);
							}
						}
						if (lowestCommonSuperType != NumericType.getInstance()) {
							min = Converter.convert(min, lowestCommonSuperType, rules);
						}
						getNextOutputter().append(min);
					}
					getNextOutputter().close();
				}
			}
		}
	}
}
