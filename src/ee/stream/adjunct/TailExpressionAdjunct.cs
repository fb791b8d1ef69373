/*
 * Streams the tail of a sequence. The filter built here lets a FilteringFeed drop items before a
 * fixed start position and pass every item from that position on. No state is kept beyond the
 * start value captured when the filter is made.
 */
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
/// Streaming implementation for an Expression that selects a contiguous subsequence of a sequence,
/// starting at a specified position through to the end of the sequence.
/// </summary>

public class TailExpressionAdjunct : FilteringAdjunct {


	/*@Nullable*/
	public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out) {
		// The start position is read from the expression once, when the filter is built, and the
		// lambda captures it for every later item.
		int start = ((TailExpression)getExpression()).getStart();
		// With start 3, positions 1 and 2 answer SKIP and positions 3, 4 and onward answer
		// MATCHES. The lambda never answers DONE, so the feed keeps reading to the end of the
		// input.
		return new FilteringFeed.FilterLambda((item, position) => {
			return position >= start ? FilteringFeed.FilterResult.MATCHES : FilteringFeed.FilterResult.SKIP;
		});
	}
}



}
