using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.tree;
using Saxon.Hej.trans;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.s9api;
using Saxon.Hej.@event;

namespace Saxon.Eej.ee.stream.om
{
	/// <summary>An element node that exists only while the streaming construct is open.</summary>
	/// <remarks>
	/// An element node that exists only while the streaming construct is open. It holds the
	/// attributes and in-scope namespaces of the element, serving as a handle on the real element
	/// while it is still streaming through the pipeline.
	/// </remarks>
	public class FleetingElementNode : FleetingParentNode
	{
		/// <summary>
		/// Null until set by the four-argument constructor or setNamespaceMap; the two-argument
		/// constructor leaves it unset, so getAllNamespaces and getInScopeNamespaces return null
		/// until then.
		/// </summary>
		private NamespaceMap inScopeNamespaces;

		/// <summary>
		/// Null until set by the four-argument constructor or setAttributes; iterateAxis,
		/// getAttributeValue and the ordering helpers dereference it without a check.
		/// </summary>
		private AttributeMap attributeMap;

		/// <summary>
		/// Create a fleeting element node
		/// </summary>
		/// <param name="name">the name code for the new element node</param>
		/// <param name="type">the type annotation for the new element node</param>
		public FleetingElementNode(NodeName name, SchemaType type)
		{
			setNodeKind(Type.ELEMENT);
			setNodeName(name);
			setTypeAnnotation(type);
		}

		/// <summary>
		/// Create a fleeting element node
		/// </summary>
		/// <param name="name">the name code for the new element node</param>
		/// <param name="type">the type annotation for the new element node</param>
		/// <param name="attributes">the attributes of the new element</param>
		/// <param name="namespaces">Namespaces that are in scope for the new element</param>
		public FleetingElementNode(NodeName name, SchemaType type, AttributeMap attributes, NamespaceMap namespaces)
		{
			setNodeKind(Type.ELEMENT);
			setNodeName(name);
			setTypeAnnotation(type);
			setAttributes(attributes);
			setNamespaceMap(namespaces);
		}

		/// <summary>Set the namespace map. This must be done before any child nodes are added</summary>
		public void setNamespaceMap(NamespaceMap namespaces)
		{
			inScopeNamespaces = namespaces;
		}

		public override NamespaceMap getAllNamespaces()
		{
			return inScopeNamespaces;
		}

		/// <summary>Set the attribute collection. This must be done before any child nodes are added</summary>
		public void setAttributes(AttributeMap attributes)
		{
			attributeMap = attributes;
		}

		public override void copy(Receiver outstream, int copyOptions, Location locationId)
		{
			throw new UnsupportedOperationException("copy() is not supported for streamed " + Err.wrap(getDisplayName(), Type
				.ELEMENT) + " element node");
		}

		/// <summary>Locate nodes on a given axis of this element node</summary>
		/// <param name="axisNumber">the axis to be searched</param>
		/// <param name="nodeTest">the test to be applied to nodes on the required axis</param>
		/// <returns>an iterator over the selected nodes</returns>
		public override AxisIterator iterateAxis(int axisNumber, NodePredicate nodeTest)
		{
			switch (axisNumber)
			{
				case AxisInfo.ATTRIBUTE:
				{
					// An empty attribute map short-circuits here, before any name pool lookup.
					if (attributeMap.size() == 0)
					{
						return EmptyIterator.ofNodes();
					}
					// A name test can match at most one attribute, so a direct fingerprint lookup
					// replaces scanning and filtering the whole map.
					if (nodeTest is NameTest)
					{
						AttributeInfo att = attributeMap.getByFingerprint(((NameTest)nodeTest).getFingerprint(), getConfiguration
							().getNamePool());
						if (att != null)
						{
							// A new attribute node is built on every request, so repeated
							// navigation yields distinct objects; identity of attributes rests on
							// FleetingNode.Equals comparing parent and name, not on reference.
							return SingleNodeIterator.makeIterator(makeAttributeNode(att));
						}
						else
						{
							return EmptyIterator.ofNodes();
						}
					}
					else
					{
						return new Navigator.AxisFilter(new AttributeIterator(this, attributeMap), nodeTest);
					}
				}

				case AxisInfo.NAMESPACE:
				{
					return NamespaceNode.makeIterator(this, nodeTest);
				}

				default:
				{
					return base.iterateAxis(axisNumber, nodeTest);
				}
			}
		}

		/// <summary>Get an attribute node, given its name and value</summary>
		/// <param name="attInfo">Details of the attribute to be constructed</param>
		/// <returns>the constructed attribute node</returns>
		public FleetingNode makeAttributeNode(AttributeInfo attInfo)
		{
			Objects.requireNonNull<AttributeInfo>(attInfo);
			// The attribute node gets its node number from the document root when its parent is
			// set, so numbers keep growing with each call.
			FleetingNode att = new FleetingNode();
			att.setParent(this);
			att.setNodeKind(Type.ATTRIBUTE);
			att.setNodeName(attInfo.getNodeName());
			att.setTypeAnnotation(attInfo.getType());
			att.setStringValue(StringView.tidy(attInfo.getValue()));
			return att;
		}

		public AttributeMap getAttributes()
		{
			return attributeMap;
		}

		public override NamespaceMap getInScopeNamespaces()
		{
			return inScopeNamespaces;
		}

		public override string getAttributeValue(string uri, string local)
		{
			return attributeMap.getValue(uri, local);
		}

		/// <summary>
		/// Returns the zero-based position of the attribute in the map's iteration order, or
		/// int.MaxValue when no attribute matches.
		/// </summary>
		public int getAttributeIndex(string uri, string local)
		{
			int i = 0;
			foreach (AttributeInfo at in attributeMap)
			{
				NodeName name = at.getNodeName();
				if (name.hasURI(uri) && name.getLocalPart().Equals(local))
				{
					return i;
				}
				else
				{
					i++;
				}
			}
			return int.MaxValue;
		}

		/// <summary>Compare the order of two attribute nodes that share a common parent</summary>
		/// <param name="one">the first attribute node</param>
		/// <param name="two">the second attribute node</param>
		/// <returns>negative value: `one` precedes `two`; zero: they are the same; positive: `one` follows `two`</returns>
		public int compareAttributeOrder(NodeName one, NodeName two)
		{
			// Returns -1 if `one` comes first in the map's iteration order and +1 if `two` does;
			// throws if neither name is present.
			if (one.Equals(two))
			{
				return 0;
			}
			foreach (AttributeInfo at in attributeMap)
			{
				NodeName name = at.getNodeName();
				if (name.Equals(one))
				{
					return -1;
				}
				if (name.Equals(two))
				{
					return +1;
				}
			}
			throw new IllegalStateException("Attribute not found in attribute list");
		}

		/// <summary>
		/// Unlike getAttributeIndex this position is one-based, and -1 means not found; generateId
		/// and namespace ordering both rely on these values.
		/// </summary>
		public int getNamespaceNodeIndex(string prefix)
		{
			int i = 0;
			AxisIterator iter = iterateAxis(AxisInfo.NAMESPACE);
			NodeInfo test;
			while ((test = (NodeInfo)iter.next()) != null)
			{
				i++;
				if (test.getLocalPart().Equals(prefix))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Replays only the start tag to the receiver; the caller is responsible for children and
		/// the matching end event.
		/// </summary>
		public override void notify(Receiver @out)
		{
			@out.startElement(getNodeName(), getSchemaType(), getAttributes(), getAllNamespaces(), this, ReceiverOption.NONE);
		}
	}
}
