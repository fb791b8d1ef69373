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
/// Modified streamability rules for the string() function. This allows the source type to be
/// of any item type, not just node
/// </summary>
public class StringFnStreamer : ComposingAdjunct {

	/**
	 * Make the tree of ItemFeeds corresponding to this Expression. This method is only
	 * called for expressions classified as streamable; for all other expressions an exception
	 * is thrown.
	 *
	 *
	 * @param watchManager the Watch Manager established by the Controller
	 * @param out          the push destination for the results
	 * @param context The runtime context for dynamic evaluation, containing context information for
	 *                use by functions, variable values, etc during the transformation, and the output
	 *                state.
	 * @return a destination primed with the head of the tree
	 * @throws net.sf.saxon.trans.XPathException if this is a streaming error
	 */
	public override ItemFeed makeComposingAction(WatchManager watchManager, ItemFeed @out, XPathContext context) {
		// Each item reaching this feed is replaced by its string value before being passed on, so
		// any item type is accepted, not only nodes.
		return new StringValueFeed(@out, context);
	}

	/**
	 * Make an ItemFeed whose action is to output the string values of the objects it
	 * writes to. This is used when we come to an expression that can't be streamed,
	 * such as doc(string(item)): we then revert to the normal pull mechanism.
	 */

	public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
		// Builds the same feed as makeComposingAction, for the fallback case where the enclosing
		// expression cannot itself be streamed.
		return new StringValueFeed(@out, context);
	}

}

}
