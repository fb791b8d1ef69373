using System;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trace;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream

{
	public class ComponentInversion
	{

		private readonly Expression body;

		/// <summary>
		/// Stays null until invert succeeds; getWatch and explain dereference it, so invert must
		/// run first.
		/// </summary>
		private Inversion inversion;

		private SlotManager stackFrame;

		/**
	 * Create the component inversion for streaming
	 *
	 * @param body the body of the component, which must be an expression
	 * that is consuming (that is, it must have a consuming operand)
	     */
		public ComponentInversion(Expression body)
		{
			this.body = body;
		}

		/**
	 * Get a watch so the function can be called as a user-function head call (ancestor::para/parent::* for example)
	 * @param wm current watch manager
	 * @param result An itemFeed for the returned items
	 * @param context XPath execution context
	 * @return A watch, i.e. the lowest trigger
	 */
		public Watch getWatch(WatchManager wm, ItemFeed result, XPathContext context)
		{
			return inversion.getWatch(wm, result, context);
		}
		/**
	 * Perform the inversion (Invert an expression tree so it can be evaluated in streaming mode).
	 *
	 * @param isW3CStreamable is the component declared as streamable (in accordance with the W3C syntax)?
	 * @throws XPathException for example if the component is not guaranteed streamable (i.e. called with
	 *   inappropriate access method)
	     */
		public void invert(bool isW3CStreamable)
		{
			try
			{
				// The second argument is false because a component body is never the control
				// expression of a grouping.
				inversion = Inversion.invertExpression(body, false);
			}
			catch (XPathException err)
			{
				// The message says whether the W3C rules judged the component streamable, so a
				// failure on a declared-streamable component is told apart from one on an
				// undeclared component.
				String removeStreaming = isW3CStreamable ? "although it is" : "and is not";
				XPathException err2 = new XPathException("Component cannot be streamed, " +
				                                         removeStreaming + " guaranteed streamable according to W3C rules. " + err.Message, "SXST0062");
				// The wrapped error takes the inner error's code, so SXST0062 given above is
				// replaced by the underlying code.
				err2.setErrorCode(err.getErrorCodeLocalPart());
				err2.setLocator(body.getLocation());
				err2.setXPathContext(err.getXPathContext());
				throw err2;
			}
		}
		/**
	 * Set stackframe for caching in this object
	 * @param frame Frame containing local variables
	     */
		public void setStackFrame(SlotManager frame)
		{
			this.stackFrame = frame;
		}
		/**
	 * Get stackframe with cached values
	 * @return The framestack
	     */
		public SlotManager getStackFrame()
		{
			return stackFrame;
		}

		/**
	 * Get inversion of expression
	 *
	 * @return inversion expression if exists or nullable if not
	     */
		public Inversion getInversion()
		{
			return inversion;
		}
		public void explain(ExpressionPresenter presenter)
		{
			Expression body = this.body;

			presenter.emitAttribute("line", "" + body.getLocation().getLineNumber());
			presenter.emitAttribute("module", body.getLocation().getSystemId());
			presenter.emitAttribute("streaming", "true");

			inversion.explain(presenter);
			body.export(presenter);
		}

	}
}
