using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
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
/// Streaming implementation for an Expression that selects an item from a sequence, based on
/// the index position. Currently implemented only for constant indexes
/// </summary>
public class SubscriptExpressionAdjunct : FilteringAdjunct, FeedMaker {

	/**
	 * Get an agency (for example a FeedMaker, or PushPolicyMaker) that prepares the evaluation strategy for a streamable operand
	 * of the expression to which this adjunct belongs.
	 *
	 * @param arg the argument number, 0..n, counting only the argment declared to be consuming
	 * @return an agency for preparing the push mechanism for that argument.
	 */
	public override FeedMaker getFeedMaker(int arg) {
		// Only the base operand (arg 0) is filtered by position; any other operand, such as the
		// subscript itself, gets the default feed.
		return arg == 0 ? this : getDefaultFeedMaker(arg);
	}


	/*@Nullable*/
	public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out) {
		// The subscript is evaluated once when the filter is built, so it must not depend on the
		// streamed items.
		NumericValue position = (NumericValue)(
				((SubscriptExpression)getExpression()).getSubscriptExpression().evaluateItem(context));
		// A non-integral subscript becomes -1, and since positions start at 1 nothing then
		// matches; for example 2.5 selects no item while 2 selects the second.
		int pos = position.isWholeNumber() ? (int)position.round(0).longValue() : -1;
		// A subscript is a subsequence whose first and last positions are equal.
		return new SubsequenceStreamer.SubsequenceFilter(pos, pos);
	}


}

}
