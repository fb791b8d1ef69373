using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.trans;

using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree;
using Saxon.Hej.s9api;
using Saxon.Eej.ee.stream.om;
using Saxon.Ejavax.xml.transform;
using Generic = System.Collections.Generic;

using ListIterator = Saxon.Hej.tree.iter.ListIterator;
using Saxon.Hej.@event;

namespace Saxon.Eej.ee.stream.om
{
	/// <summary>A parent node (document or element) that exists only while the streaming construct is open.</summary>
	public abstract class FleetingParentNode : FleetingNode
	{
		/// <summary>
		/// Set by the streaming code, because the children themselves cannot be inspected here.
		/// </summary>
		private bool hasChildren;

		/// <summary>Abstract notify method for writing this node to a Receiver (serialization)</summary>
		public abstract void notify(Receiver @out);

		/// <summary>Returns true if there are any child nodes for this element. Return false if not.</summary>
		public override bool hasChildNodes()
		{
			return hasChildren;
		}

		public void setHasChildren(bool has)
		{
			hasChildren = has;
		}

		/// <summary>Determine whether this node has the same identity as another node</summary>
		/// <param name="other">the node to be compared with this node</param>
		/// <returns>true if this Node object and the supplied Node object represent the same node.</returns>
		public override bool Equals(object other)
		{
			// Parent nodes exist as one object per real node, so identity is reference identity;
			// this replaces the value equality in FleetingNode.
			return this == other;
		}

		/// <summary>Get hash code for comparing node identity</summary>
		/// <returns>A hash code reflecting the node identity.</returns>
		public override int GetHashCode()
		{
			// The identity hash keeps hashing consistent with the reference-based Equals.
			return Saxon.Ejava.lang.System.identityHashCode(this);
		}
	}
}
