/*
 * Keeps streamed output in document order while selected parent nodes are still being built into
 * grounded values. Starting a selected node asks the subclass for a PendingItem, pushes it and
 * reserves a slot in valuesReadyToBeOutput. Grounded items that arrive in the meantime queue
 * behind that slot, and ending the node fills it. Only when the outermost pending node ends is the
 * whole list flushed, in slot order, to the next outputter.
 */
using Saxon.Eej.ee.stream.om;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.trans;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.s9api;
using Saxon.Hej.@event;
using Saxon.Hej.tree;
using Saxon.Hej.value;
using Generic = System.Collections.Generic;


namespace Saxon.Eej.ee.stream.feed
{
	public abstract class AbsorptionFeed : GroundedItemFeed
	{
		/// <summary>
		/// Subclasses supply the tree builder for a node; sequenceNr is the slot its finished value
		/// must occupy.
		/// </summary>
		protected internal abstract AbsorptionFeed.PendingItem makePendingItem(int sequenceNr, FleetingParentNode node);

		protected internal abstract Sequence processGroundedItem(Item item);

		/// <summary>
		/// The innermost node under construction is on top; an empty stack means nothing is pending
		/// and items can go straight out.
		/// </summary>
		private readonly System.Collections.Generic.Stack<AbsorptionFeed.PendingItem> valuesUnderConstructionStack = new System.Collections.Generic.Stack
			<AbsorptionFeed.PendingItem>();

		internal System.Collections.Generic.IList<Saxon.Hej.om.Sequence> valuesReadyToBeOutput = new System.Collections.Generic.List
			<Saxon.Hej.om.Sequence>(5);

		public AbsorptionFeed(ItemFeed result, XPathContext context) : base(result, context)
		{
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override Receiver startSelectedParentNode(FleetingParentNode node, Location
			 locationId)
		{
			// The slot number is the list length before the placeholder is added, so it indexes
			// the placeholder exactly. Example: an outer start takes slot 0, an appended item
			// takes 1 and an inner start takes 2; the inner end fills 2, then the outer end fills
			// 0 and flushes slots 0, 1 and 2.
			AbsorptionFeed.PendingItem pending = makePendingItem(valuesReadyToBeOutput.Count
				, node);
			valuesUnderConstructionStack.Push(pending);
			valuesReadyToBeOutput.Add(StringValue.EMPTY_STRING);
			return pending.getGatherer();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void endSelectedParentNode(Location locationId)
		{
			if (!hasFailed())
			{
				AbsorptionFeed.PendingItem pending = valuesUnderConstructionStack.Pop();
				int valueNr = pending.getSequenceNr();
				// Replaces the placeholder, so the value keeps the position its start event
				// reserved.
				valuesReadyToBeOutput[valueNr] = pending.deliver();
				if (valuesUnderConstructionStack.Count == 0)
				{
					Outputter outputter = getNextOutputter();
					foreach (Sequence val in valuesReadyToBeOutput)
					{
						ItemFeed.processItems(val.iterate(), outputter);
					}
					valuesReadyToBeOutput.Clear();
				}
			}
		}

		public override void append(Item item)
		{
			if (!hasFailed())
			{
				Sequence val = processGroundedItem(item);
				if (!hasFailed())
				{
					if (valuesUnderConstructionStack.Count == 0)
					{
						if (val is Item)
						{
							getNextOutputter().append((Item)val);
						}
						else
						{
							ItemFeed.processItems(val.iterate(), getNextOutputter());
						}
					}
					else
					{
						// An earlier pending tree is not finished yet, so this value waits in the
						// list behind it to keep document order.
						valuesReadyToBeOutput.Add(val);
					}
				}
			}
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void setHasFailed()
		{
			// we are in trouble: we've got an error while reading a pending tree
			// We have to avoid delivering it, or re-attempting to deliver it...
			if (valuesUnderConstructionStack.Count != 0)
			{
				// Only the innermost pending item is rolled back; nothing is popped here.
				valuesUnderConstructionStack.Peek().rollback();
			}
			base.setHasFailed();
		}

		public abstract class PendingItem
		{
			internal int sequenceNr;

			/// <returns>the sink to be used for constructing the XDM tree</returns>
			/// <exception cref="Saxon.Hej.trans.XPathException"/>
			public abstract Receiver getGatherer();

			/// <returns>the constructed XDM tree</returns>
			/// <exception cref="Saxon.Hej.trans.XPathException"/>
			public abstract Sequence deliver();

			public abstract void rollback();

			public PendingItem(int sequenceNr)
			{
				this.sequenceNr = sequenceNr;
			}

			/// <summary>The position in the sequence of results</summary>
			/// <returns>the position</returns>
			public int getSequenceNr()
			{
				return sequenceNr;
			}
		}
	}
}
