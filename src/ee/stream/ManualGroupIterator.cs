/*
 * Positions a ManualIterator on one item and also holds the current grouping key and a mutable
 * list of the current group's items. Callers fill the list with startNewCurrentGroup and
 * appendToCurrentGroup, or replace it with setCurrentGroup.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream
{
	public class ManualGroupIterator : ManualIterator, GroupIterator
	{
		private AtomicSequence currentGroupingKey;
		private IList<Item> currentGroupItems = new List<Item>();

		public ManualGroupIterator(Item item, int position) : base(item, position)
		{
		}

		/// <summary>
		/// Returns this same object rather than a copy, so later changes to the group are seen
		/// through the snapshot.
		/// </summary>
		public ManualGroupIterator getSnapShot(XPathContext context)
		{
			return this;
		}

		public void setCurrentGroupingKey(AtomicSequence key)
		{
			currentGroupingKey = key;
		}

		public virtual AtomicSequence getCurrentGroupingKey()
		{
			return currentGroupingKey;
		}

		public void setCurrentGroup(IList<Item> group)
		{
			currentGroupItems = group;
		}

		public void appendToCurrentGroup(Item item)
		{
			currentGroupItems.Add(item);
		}

		public void startNewCurrentGroup(Item item)
		{
			currentGroupItems.Clear();
			currentGroupItems.Add(item);
		}

		public virtual SequenceIterator iterateCurrentGroup()
		{
			return new ListIterator.Of<Item>(currentGroupItems);
		}

		/// <summary>
		/// A linear Contains over the list, which compares items using Equals.
		/// </summary>
		public bool currentGroupContains(Item item)
		{
			return currentGroupItems.Contains(item);
		}
	}
}
