using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;

namespace Saxon.Eej.ee.stream
{
	/// <summary>
	/// A pattern that matches a node if and only is it is a member of the current group (as selected by
	/// xsl:for-each-group)
	/// </summary>
	public class CurrentGroupPattern : AnchorPattern
	{
		/// <summary>
		/// One shared instance, since the pattern has no state of its own.
		/// </summary>
		private static readonly CurrentGroupPattern THE_INSTANCE = new CurrentGroupPattern();

		public static CurrentGroupPattern getInstance()
		{
			return THE_INSTANCE;
		}

		protected internal CurrentGroupPattern()
		{
		}

		public override bool matchesCurrentGroup()
		{
			return true;
		}

		public override bool matchesBeneathAnchor(NodeInfo node,
												  NodeInfo anchor,
												  XPathContext context)
		{
			// This cast assumes the current group iterator is always a ManualGroupIterator when
			// this pattern is used; membership uses the list's Contains, so it depends on the
			// items' equality.
			return ((ManualGroupIterator)context.getCurrentGroupIterator()).currentGroupContains(node);
		}

		/// <summary>
		/// Diagnostic print of the expression structure. The abstract expression tree
		/// is written to the supplied output destination.
		/// </summary>

		public override void export(ExpressionPresenter presenter)
		{
			presenter.startElement("p.currentGroup");
			presenter.endElement();
		}
	}
}
