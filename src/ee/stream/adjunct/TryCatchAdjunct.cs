/*
 * Streams try/catch by buffering every item from the try branch in a SequenceCollector and copying
 * the buffer to the real output only when the feed closes. When a non-global dynamic error
 * arrives, the buffer is abandoned and the first catch clause whose name test matches the error
 * code is evaluated straight into the original result, which is then closed. A global error is
 * first marked non-global and then rethrown, as is any error that no clause matches.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// This class provides support for try/catch in streamed mode
	/// </summary>
	public class TryCatchAdjunct : TransmissionAdjunct, FeedMaker
	{
		public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed outputItemFeed, XPathContext context)
		{
			return new TryCatchFeed(getExpression(), outputItemFeed, context);
		}

		public class TryCatchFeed : ItemFeed
		{
			/// <summary>
			/// The original result, to which output should eventually be sent
			/// </summary>

			private readonly ItemFeed originalResult;

			/// <summary>
			/// Set when the first non-global error is handled; after that, close forwards nothing
			/// and later non-global errors are ignored.
			/// </summary>
			private bool done = false;

			/// <summary>
			/// Lets dynamicError open the original result itself if an error arrives before open
			/// has been called.
			/// </summary>
			private bool opened = false;

			/// <summary>
			/// Construct a TryCatchItemReceiver
			/// </summary>
			/// <param name="exp">the TryCatch expression</param>
			/// <param name="out">the ultimate destination for results</param>
			/// <param name="context">the dynamic context</param>
			/// <exception cref="Saxon.Hej.trans.XPathException"/>
			internal TryCatchFeed(Expression exp, ItemFeed @out, XPathContext context) : base(new ComplexContentOutputter(new SequenceCollector(@out
				.getPipelineConfiguration())), context, true)
			{
				setExpression(exp);
				originalResult = @out;
			}

			/// <exception cref="Saxon.Hej.trans.XPathException"/>
			public override void open(Terminator terminator)
			{
				originalResult.open(terminator);
				getNextOutputter().open();
				opened = true;
			}

			/// <exception cref="Saxon.Hej.trans.XPathException"/>
			public override void append(Item item)
			{
				getNextOutputter().append(item);
			}

			/// <exception cref="Saxon.Hej.trans.XPathException"/>
			public override void close()
			{
				// This cast holds because the constructor wrapped a SequenceCollector in a
				// ComplexContentOutputter.
				SequenceCollector sequenceCollector = (SequenceCollector)((ComplexContentOutputter)getNextOutputter()).getReceiver();
				sequenceCollector.close();
				// After a catch clause has run, the buffered try output is dropped and the
				// original result is already closed.
				if (done)
				{
					return;
				}
				try
				{
					foreach (Item item in sequenceCollector.getList())
					{
						originalResult.append(item);
					}
				}
				catch (XPathException e)
				{
                    // An error raised while forwarding the buffer goes through the catch clauses
                    // like any other error.
                    dynamicError(e);
				}
				originalResult.close();
			}

			public override void dynamicError(XPathException err)
			{
				if (err.isGlobalError())
				{
					err.setIsGlobalError(false);
				}
				else
				{
					if (done)
					{
						return;
					}
					if (!opened)
					{
						open(new Terminator());
					}
					done = true;
					StructuredQName errorCode = err.getErrorCodeQName();
					TryCatch.CatchClause[] catchClauses = ((TryCatch)getExpression()).getCatchClauses();
					foreach (TryCatch.CatchClause catchClause in catchClauses)
					{
						if (errorCode == null)
						{
							// An error without a code is matched against a fixed name in the Saxon
							// namespace.
							errorCode = new StructuredQName("saxon", NamespaceConstant.SAXON, "XXXX9999");
						}
						if (catchClause.nameTest.matches(errorCode))
						{
							Expression catchExp = catchClause.catchOp.getChildExpression();
							// The catch expression runs in a new context that carries the caught
							// exception.
							XPathContextMajor c2 = getContext().newContext();
							c2.setCurrentException(err);
							ItemFeed.processItems(catchExp.iterate(c2), originalResult);
							originalResult.close();
							return;
						}
					}
				}
				// Unmatched errors and demoted global errors are rethrown marked as not yet
				// reported.
				err.setHasBeenReported(false);
				throw err;
			}
		}
	}
}
