using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Singulink.Numerics;
using Microsoft.Extensions.Primitives;
using ICU4N.Globalization;
using ICU4N.Text;
using ICU4N.Util;


using Saxon.Ejava.util;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Dotnet;



using XmlProcessingException = Saxon.Hej.trans.XmlProcessingException;
using Saxon.Eej.ee.expr;
using Saxon.Eej.trans;
using Saxon.Eej.ee.optim;
using Saxon.Eej.ee.trace;
using Saxon.Eej.ee.trans;
using Saxon.Eej.ee.expr.collection;
using Saxon.Eej.ee.functions;
using Saxon.Eej.ee.functions.admin;
using Saxon.Eej.ee.functions.collection;
using Saxon.Eej.ee.functions.java;
using Saxon.Eej.ee.functions.math;
using Saxon.Eej.ee.instruct;
using Saxon.Eej.ee.jaxp;
using Saxon.Eej.ee.lib;
using Saxon.Eej.ee.req;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.sort;
using Saxon.Eej.ee.type;
using Saxon.Eej.ee.value;
using Saxon.Eej.ee.pattern;
using Saxon.Eej.ee.type.converters;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.adjunct;
namespace Saxon.Eej.ee.stream.adjunct {
/// <summary>
/// Streaming implementation for the fn:subsequence function
/// </summary>
public class SubsequenceStreamer : FilteringAdjunct, FeedMaker {

	/**
	 * Get an agency (for example a FeedMaker, or PushPolicyMaker) that prepares the evaluation strategy for a streamable operand
	 * of the expression to which this adjunct belongs.
	 *
	 * @param arg the argument number, 0..n, counting only the argment declared to be consuming
	 * @return an agency for preparing the push mechanism for that argument.
	 */
	public override FeedMaker getFeedMaker(int arg) {
		// Only the first argument, the sequence being filtered, is streamed through this filter;
		// start and length get the default feed.
		return arg == 0 ? this : getDefaultFeedMaker(arg);
	}

	/*@Nullable*/
	public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out) {
		SystemFunctionCall sfc = (SystemFunctionCall)getExpression();
		SystemFunction fn = sfc.getTargetFunction();
		// Start and length are rounded to whole numbers and cast to int, then evaluated once per
		// filter.
		int start = (int)((NumericValue)(sfc.getArg(1).evaluateItem(context))).round(0).longValue();
		int last;
		if (fn.getArity() == 3) {
			int length = (int)((NumericValue)(sfc.getArg(2).evaluateItem(context))).round(0).longValue();
			// For example start 3 with length 2 gives positions 3 and 4; overflow in this sum is
			// not checked.
			last = start + length - 1;
		} else {
			// Without a length argument the range runs to the end of the input.
			last = int.MaxValue;
		}
		return new SubsequenceFilter(start, last);
	}

	public class SubsequenceFilter : FilteringFeed.Filter {

		private readonly int first;
		private readonly int last;

		public SubsequenceFilter(int first, int last) {
			this.first = first;
			this.last = last;
		}

		/// <summary>
		/// Returning DONE once past last lets the feed stop reading the rest of the stream;
		/// positions before first are skipped.
		/// </summary>
		public FilteringFeed.FilterResult matches(Item item, int position) {
			if (position < first) {
				return FilteringFeed.FilterResult.SKIP;
			} else if (position <= last) {
				return FilteringFeed.FilterResult.MATCHES;
			} else {
				return FilteringFeed.FilterResult.DONE;
			}
		}
	}

}

}
