using Generic = System.Collections.Generic;

using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.util;
using Saxon.Hej.value;
using Saxon.Hej.lib;
using Saxon.Hej.@event;
using Saxon.Ejavax.xml.transform;

using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.om
{
	/// <summary>A node that exists only while the streaming construct is open.</summary>
	/// <remarks>
	/// A node that exists only while the streaming construct is open. It serves as a handle
	/// on the real node while it is still streaming through the pipeline.
	/// </remarks>
	public class FleetingNode : NodeInfo, Location, SourceLocator
	{
		/// <summary>
		/// Null for a node with no parent; getDepth then reports 0.
		/// </summary>
		private FleetingNode parent;

		/// <summary>
		/// Inherited from the parent in setParent, so a node must be attached before anything that
		/// reads root: system id, configuration, name pool, generateId.
		/// </summary>
		protected internal FleetingDocumentNode root;

		private int nodeKind;

		private NodeName nodeName;

		private SchemaType typeAnnotation;

		private UnicodeString stringValue;

		/// <summary>
		/// Allocated from the root when the parent is set; compareOrder for elements, text,
		/// comments and PIs compares these numbers, so allocation order must follow document order.
		/// </summary>
		private int nodeNumber;

		public FleetingNode()
		{
		}

		public Item head()
		{
			return this;
		}

		/// <summary>Get the TreeInfo for the Document that this node belongs to</summary>
		/// <returns>the TreeInfo containing information about the document tree; null for a free-standing element node</returns>
		public virtual TreeInfo getTreeInfo()
		{
			return root;
		}

		/// <summary>Get the depth of the node in the tree.</summary>
		/// <remarks>
		/// Get the depth of the node in the tree. The depth is 0 for a document node, or
		/// the number of ancestor element nodes for another node.
		/// </remarks>
		/// <returns>the depth of the node in the tree</returns>
		public int getDepth()
		{
			if (parent != null)
			{
				return parent.getDepth() + 1;
			}
			else
			{
				// this fleeting node doesn't have a parent
				return 0;
			}
		}

		public int getNodeNumber()
		{
			return nodeNumber;
		}

		/// <summary>
		/// The parent must already have its root set, otherwise reading parent.root fails or gives
		/// a null root.
		/// </summary>
		public void setParent(FleetingNode parent)
		{
			this.parent = parent;
			root = parent.root;
			nodeNumber = root.allocateNodeNumber();
		}

		public void setNodeName(NodeName name)
		{
			nodeName = name;
		}

		public void setNodeKind(int nodeKind)
		{
			this.nodeKind = nodeKind;
		}

		public void setStringValue(UnicodeString stringValue)
		{
			this.stringValue = stringValue;
		}

		public void setTypeAnnotation(SchemaType typeAnnotation)
		{
			this.typeAnnotation = typeAnnotation;
		}

		public int getNodeKind()
		{
			return nodeKind;
		}

		/// <summary>
		/// Only attribute and namespace nodes get value equality (same kind, same parent object,
		/// same name or prefix); any other kind is equal only to itself, since they are rebuilt on
		/// each request.
		/// </summary>
		public override bool Equals(object other)
		{
			if (this == other)
			{
				return true;
			}
			if (other is FleetingNode)
			{
				FleetingNode them = (FleetingNode)other;
				switch (getNodeKind())
				{
					case Type.ATTRIBUTE:
					{
						return getNodeKind() == them.getNodeKind() && getParent() == them.getParent() && getNodeName().Equals(them.
							getNodeName());
					}

					case Type.NAMESPACE:
					{
						return getNodeKind() == them.getNodeKind() && getParent() == them.getParent() && getLocalPart().Equals(them
							.getLocalPart());
					}

					default:
					{
						return false;
					}
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Must stay consistent with Equals: attribute and namespace nodes hash on parent and local
		/// part; other kinds use the default hash.
		/// </summary>
		public override int GetHashCode()
		{
			int kind = getNodeKind();
			if (kind == Type.ATTRIBUTE || kind == Type.NAMESPACE)
			{
				return getParent().GetHashCode() ^ getLocalPart().GetHashCode();
			}
			else
			{
				return base.GetHashCode();
			}
		}

		public virtual string getSystemId()
		{
			return root.getSystemId();
		}

		public virtual string getBaseURI()
		{
			return Navigator.getBaseURI(this);
		}

		public Location saveLocation()
		{
			return this;
		}

		/// <summary>Determine the relative position of this node and another node, in document order.</summary>
		/// <remarks>
		/// Determine the relative position of this node and another node, in document order.
		/// The other node will always be in the same document.
		/// </remarks>
		/// <param name="other">The other node, whose position is to be compared with this node</param>
		/// <returns>-1 if this node precedes the other node, +1 if it follows the other node, or 0 if they are the same node. (In this case, isSameNode() will always return true).</returns>
		public int compareOrder(NodeInfo other)
		{
			// Attribute and namespace nodes that are equal by value count as the same position.
			if (Equals(other))
			{
				return 0;
			}
			switch (getNodeKind())
			{
				case Type.DOCUMENT:
				{
					// document node is first in document order
					return -1;
				}

				case Type.ELEMENT:
				{
					// An element precedes its own attributes and namespaces; otherwise it is
					// compared with their owning element.
					if (other.getNodeKind() == Type.ATTRIBUTE || other.getNodeKind() == Type.NAMESPACE)
					{
						if (Equals(other.getParent()))
						{
							return -1;
						}
						else
						{
							return compareOrder(other.getParent());
						}
					}
					else
					{
						// Assumes the other node is also a FleetingNode; a node of another kind
						// would make this cast fail.
						return getNodeNumber().CompareTo(((FleetingNode)other).getNodeNumber());
					}
				}

				case Type.TEXT:
				case Type.PROCESSING_INSTRUCTION:
				case Type.COMMENT:
				{
					if (other.getNodeKind() == Type.ATTRIBUTE || other.getNodeKind() == Type.NAMESPACE)
					{
						return compareOrder(other.getParent());
					}
					else
					{
						return getNodeNumber().CompareTo(((FleetingNode)other).getNodeNumber());
					}
				}

				case Type.ATTRIBUTE:
				{
					if (other.getNodeKind() == Type.ATTRIBUTE)
					{
						if (getParent().Equals(other.getParent()))
						{
							return ((FleetingElementNode)getParent()).compareAttributeOrder(NameOfNode.makeName(this), NameOfNode.makeName
								(other));
						}
						else
						{
							return getParent().compareOrder(other.getParent());
						}
					}
					else
					{
						if (other.getNodeKind() == Type.NAMESPACE)
						{
							if (getParent().Equals(other.getParent()))
							{
								// On one element, namespace nodes come before attribute nodes.
								return +1;
							}
							else
							{
								return getParent().compareOrder(other.getParent());
							}
						}
						else
						{
							if (other.Equals(getParent()))
							{
								return +1;
							}
							else
							{
								return getParent().compareOrder(other);
							}
						}
					}
				}

				case Type.NAMESPACE:
				{
					if (other.getNodeKind() == Type.NAMESPACE)
					{
						if (getParent().Equals(other.getParent()))
						{
							int p1 = ((FleetingElementNode)getParent()).getNamespaceNodeIndex(getLocalPart());
							int p2 = ((FleetingElementNode)getParent()).getNamespaceNodeIndex(other.getLocalPart());
							// Equal indexes count as "follows", but distinct prefixes on one
							// parent have distinct indexes.
							if (p1 >= p2)
							{
								return +1;
							}
							else
							{
								return -1;
							}
						}
						else
						{
							return getParent().compareOrder(other.getParent());
						}
					}
					else
					{
						if (other.getNodeKind() == Type.ATTRIBUTE)
						{
							if (getParent().Equals(other.getParent()))
							{
								return -1;
							}
							else
							{
								// if they belong to different parents, the parents determine the order
								return getParent().compareOrder(other.getParent());
							}
						}
						else
						{
							// namespaces (and attributes) follow the parent element in document order
							if (other.Equals(getParent()))
							{
								return +1;
							}
							else
							{
								return getParent().compareOrder(other);
							}
						}
					}
				}

				default:
				{
					throw new IllegalStateException();
				}
			}
		}

		/// <summary>
		/// A string value exists only for nodes whose value was set, such as attributes; for other
		/// streamed nodes the content has already gone past.
		/// </summary>
		public UnicodeString getUnicodeStringValue()
		{
			if (stringValue == null)
			{
				throw new UnsupportedOperationException("The string value of a streamed node is not available");
			}
			return stringValue;
		}

		public bool hasFingerprint()
		{
			return true;
		}

		/// <summary>
		/// Unnamed nodes such as document and text nodes give -1 rather than a fingerprint.
		/// </summary>
		public int getFingerprint()
		{
			if (nodeName == null)
			{
				return -1;
				// These node kinds have no name
			}
			return nodeName.obtainFingerprint(getNamePool());
		}

		public NodeName getNodeName()
		{
			return nodeName;
		}

		public string getLocalPart()
		{
			if (nodeName != null)
			{
				return nodeName.getLocalPart();
			}
			return "";
		}

		public string getURI()
		{
			if (nodeName != null)
			{
				return nodeName.getURI();
			}
			return "";
		}

		public string getDisplayName()
		{
			if (nodeName != null)
			{
				return nodeName.getDisplayName();
			}
			return "";
		}

		public string getPrefix()
		{
			if (nodeName != null)
			{
				return nodeName.getPrefix();
			}
			return "";
		}

		/// <summary>
		/// Get the configuration of the tree containing this node
		/// </summary>
		/// <returns>the configuration</returns>
		public virtual Configuration getConfiguration()
		{
			return root.getConfiguration();
		}

		/// <summary>Get the name pool for the tree containing this node</summary>
		/// <returns>the name pool</returns>
		public virtual NamePool getNamePool()
		{
			return root.getNamePool();
		}

		public SchemaType getSchemaType()
		{
			return typeAnnotation;
		}

		/// <summary>Get the typed value of the item.</summary>
		/// <remarks>
		/// Get the typed value of the item.
		/// For nodes whose type is unknown, the typed value is equal to the string value, as an instance
		/// of xs:untypedAtomic. Note that this differs from the rules for the data() function, which
		/// force conversion to xs:string. Note also that for element nodes, the method
		/// fails if the element has element-only content.
		/// </remarks>
		/// <returns>the typed value.</returns>
		public virtual AtomicSequence atomize()
		{
			return typeAnnotation.atomize(this);
		}

		public NodeInfo getParent()
		{
			return parent;
		}

		/// <summary>Return an iteration over the nodes reached by the given axis from this node</summary>
		/// <param name="axisNumber">the axis to be iterated over</param>
		/// <param name="nodeTest">NodeTest A pattern to be matched by the returned nodes; nodes that do
		/// not match this pattern are not returned
		/// </param>
		/// <returns>
		/// an AxisIterator that scans the nodes reachable via a given axis and returns
		/// all the nodes that match a given NodeTest.
		/// </returns>
		/// <exception cref="UnsupportedOperationException">
		/// if an axis other than ancestor, ancestor-or-self, parent, self, attribute or namespace is requested
		/// </exception>
		public virtual AxisIterator iterateAxis(int axisNumber, NodePredicate nodeTest)
		{
			// Axes that are always empty for this kind of node are answered without building an
			// iterator.
			if (AxisInfo.isAlwaysEmpty(axisNumber, nodeKind))
			{
				return EmptyIterator.ofNodes();
			}
			switch (axisNumber)
			{
				case AxisInfo.ANCESTOR:
				{
					if (nodeKind == Type.DOCUMENT)
					{
						return EmptyIterator.ofNodes();
					}
					return new Navigator.AxisFilter(new Navigator.AncestorEnumeration(this, false), nodeTest);
				}

				case AxisInfo.ANCESTOR_OR_SELF:
				{
					if (nodeKind == Type.DOCUMENT)
					{
						// shortcut
						return Navigator.filteredSingleton(this, nodeTest);
					}
					return new Navigator.AxisFilter(new Navigator.AncestorEnumeration(this, true), nodeTest);
				}

				case AxisInfo.PARENT:
				{
					return Navigator.filteredSingleton(getParent(), nodeTest);
				}

				case AxisInfo.SELF:
				{
					return Navigator.filteredSingleton(this, nodeTest);
				}

				case AxisInfo.ATTRIBUTE:
				{
					// A plain node has no attributes or namespaces; FleetingElementNode overrides
					// both axes.
					return EmptyIterator.ofNodes();
				}

				case AxisInfo.NAMESPACE:
				{
					return EmptyIterator.ofNodes();
				}

				// Child, descendant, sibling, following and preceding axes would need content
				// already consumed or not yet read, so they raise error SXST0061.
				default:
				{
					throw new UnsupportedOperationException(new XPathException("Navigation using " + AxisInfo.axisName[axisNumber
						] + " axis is not supported from a streamed input node", "SXST0061"));
				}
			}
		}

		public virtual string getAttributeValue(string uri, string local)
		{
			return null;
		}

		/// <summary>Get the root node, if it is a document node.</summary>
		/// <remarks>
		/// Get the root node, if it is a document node. If this node does
		/// not have a document as its root node, the method may either return a non-document
		/// root node, or null.
		/// </remarks>
		/// <returns>the document node that is the root of the tree to which this node belongs
		/// </returns>
		public NodeInfo getRoot()
		{
			return root;
		}

		/// <summary>Ask whether this node has any children.</summary>
		/// <remarks>Ask whether this node has any children. This method is defined on NodeInfo to avoid the cost of creating an enumeration object when it's not needed.
		/// </remarks>
		/// <returns>true if the node has one or more children</returns>
		public virtual bool hasChildNodes()
		{
			return false;
		}

		/// <summary>Output all the nodes in the subtree rooted at this node.</summary>
		/// <param name="out">the Receiver to be notified</param>
		/// <param name="copyOptions">determines handling of type annotations etc</param>
		/// <param name="locationId">
		/// Location of the copy instruction,
		/// for diagnostics, or -1 if not known
		/// </param>
		public virtual void copy(Receiver @out, int copyOptions, Location locationId)
		{
			Navigator.copy(this, @out, copyOptions, locationId);
		}

		/// <summary>
		/// Ids are built from the document number plus node number, or for attributes and
		/// namespaces from the parent's id plus 'a' or 'n' and their index; an attribute in
		/// position 2 of a parent at node 5 in document 3 gives "s3f5a2".
		/// </summary>
		public void generateId(StringBuilder buffer)
		{
			switch (getNodeKind())
			{
				case Type.ATTRIBUTE:
				{
					getParent().generateId(buffer);
					buffer.append('a').append(((FleetingElementNode)getParent()).getAttributeIndex(getURI(), getLocalPart()));
					break;
				}

				case Type.NAMESPACE:
				{
					getParent().generateId(buffer);
					buffer.append('n').append(((FleetingElementNode)getParent()).getNamespaceNodeIndex(getLocalPart()));
					break;
				}

				case Type.DOCUMENT:
				{
					buffer.append("s").append(System.Math.Abs(getTreeInfo().getDocumentNumber()));
					break;
				}

				default:
				{
					buffer.append("s").append(System.Math.Abs(getTreeInfo().getDocumentNumber())).append("f").append(nodeNumber);
					break;
				}
			}
		}

		/// <summary>
		/// Get the in-scope namespaces of this node.
		/// </summary>
		/// <returns>the in-scope namespaces (null in this case)</returns>
		public virtual NamespaceMap getInScopeNamespaces()
		{
			return null;
		}

		/// <summary>Determine whether the node has been produced by streaming</summary>
		/// <returns>true if the node has been produced by streaming</returns>
		public bool isStreamed()
		{
			return true;
		}

		public virtual void setSystemId(string systemId)
		{
		}

		// Ignore it; we find out the system id from the document node
		/// <summary>Not supported for streamed nodes</summary>
		/// <param name="buffer">a buffer that may be reused</param>
		/// <returns>nothing: the method fails</returns>
		public NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
		{
			throw new UnsupportedOperationException();
		}

		/// <summary>Get the in-scope namespaces for a fleeting node</summary>
		/// <returns>the in-scope namespaces</returns>
		public virtual NamespaceMap getAllNamespaces()
		{
			return null;
		}

		/// <summary>Get the effective boolean value of the node, as if using the boolean() function</summary>
		/// <returns>the effective boolean value</returns>
		public virtual bool effectiveBooleanValue()
		{
			return ExpressionTool.effectiveBooleanValue(iterate());
		}

		/// <summary>
		/// Reduce a value to its simplest form.
		/// </summary>
		/// <returns>this node</returns>
		public virtual GroundedValue reduce()
		{
			return this;
		}

		/// <summary>Return the grounded value of this sequence.</summary>
		/// <returns>the grounded value in which all delayed evaluation has been expanded</returns>
		/// <since>9.2</since>
		public virtual GroundedValue materialize()
		{
			return SequenceTool.toGroundedValue(iterate());
		}

		/// <summary>
		/// Get a short string describing this node
		/// </summary>
		/// <returns>
		/// for example "document-node()", "@name", or "&lt;name/&gt;"
		/// </returns>
		public virtual string toShortString()
		{
			switch (getNodeKind())
			{
				case Type.DOCUMENT:
				{
					return "document-node()";
				}

				case Type.ELEMENT:
				{
					return "<" + getDisplayName() + "/>";
				}

				case Type.ATTRIBUTE:
				{
					return "@" + getDisplayName();
				}

				case Type.TEXT:
				{
					return "text(\"" + Err.truncate30(getUnicodeStringValue()) + "\")";
				}

				case Type.COMMENT:
				{
					return "<!--" + Err.truncate30(getUnicodeStringValue()) + "-->";
				}

				case Type.PROCESSING_INSTRUCTION:
				{
					return "<?" + getDisplayName() + "?>";
				}

				case Type.NAMESPACE:
				{
					string local = getLocalPart();
					return "xmlns" + (local.Equals("") ? "" : ":" + local) + "=\"" + getUnicodeStringValue() + "\"";
				}

				default:
				{
					return "";
				}
			}
		}

		/// <summary>Return an iteration over all the items in the sequence</summary>
		/// <returns>an iterator over the items in the sequence</returns>
		public virtual Generic.IEnumerable<Item> asIterable()
		{
			return new GroundedValueAsIterable(this);
		}

		/// <summary>Determine whether this sequence contains a given node</summary>
		/// <param name="sought">the node being sought</param>
		/// <returns>true if the sought node is present in this sequence</returns>
		public virtual bool containsNode(NodeInfo sought)
		{
			return SingletonIntersectExpression.containsNode(iterate(), sought);
		}

		/// <summary>Concatenate two values (producing a value that contains all the items in the first value followed
		/// by all the items in the second.</summary>
		/// <param name="others">the items to be concatenated to this sequence</param>
		/// <returns>the concatenation of the two sequences.</returns>
		/// <since>8.9</since>
		public virtual GroundedValue concatenate(params GroundedValue[] others)
		{
			// A ZenoChain builds the concatenation without copying this node's single-item
			// sequence into an array.
			ZenoChain<Item> zenoChain = new ZenoChain<Item>();
			zenoChain = zenoChain.addAll(asIterable());
			foreach (GroundedValue other in others)
			{
				zenoChain = zenoChain.addAll(other.asIterable());
			}
			
			return new ZenoSequence(zenoChain);
		}

		/// <summary>Get the string value of this node.</summary>
		/// <returns>the string value</returns>
		public virtual string getStringValue()
		{
			return getUnicodeStringValue().ToString();
		}

		/// <summary>Get the n'th item in this list.</summary>
		/// <remarks>
		/// Get the n'th item in this list.
		/// This method is intended for situations where the number of items in the sequence
		/// is known to be small. In other situations it can be extremely inefficient.
		/// </remarks>
		/// <param name="n">the required item, counting from zero</param>
		/// <returns>the n'th item if it exists, or null otherwise</returns>
		public virtual Item itemAt(int n)
		{
			if (n != 0)
			{
				return null;
			}
			return head();
		}

		/// <summary>Get a subsequence of this single-item sequence</summary>
		/// <param name="start">the position of the first item, counting from zero</param>
		/// <param name="length">the number of items required</param>
		/// <returns>this node if the range covers it, otherwise an empty sequence</returns>
		public virtual GroundedValue subsequence(int start, int length)
		{
			// The range covers item 0 when start is at most 0 and start + length is above 0; for
			// example start -1 and length 2 returns this node, while start 0 and length 0 returns
			// the empty sequence.
			if (start <= 0 && start + length > 0)
			{
				return this;
			}
			return EmptySequence.getInstance();
		}

		/// <summary>
		/// Get the length of the sequence
		/// </summary>
		/// <returns>the number of items in the sequence</returns>
		public virtual int getLength()
		{
			return 1;
		}

		/// <summary>Create an iterator over the sequence of items that this Value represents</summary>
		/// <returns>
		/// a SequenceIterator that delivers this node
		/// </returns>
		public virtual SequenceIterator iterate()
		{
			return SingletonIterator.makeIterator(this);
		}

		/// <summary>Determine whether the other node has the same identity as this one</summary>
		/// <param name="other">The other node for comparison</param>
		/// <returns>
		/// true if this is the same node as other
		/// </returns>
		/// <since>9.6</since>
		public virtual bool isSameNodeInfo(NodeInfo other)
		{
			return Equals(other);
		}

		/// <summary>Get the public identifier of the document: null, as this node has no systemID</summary>
		/// <returns>null, as this node has no systemID</returns>
		public virtual string getPublicId()
		{
			return null;
		}

		/// <summary>Get the line number of the node within its source document entity.</summary>
		/// <returns>-1, as this information is not available for a fleeting node</returns>
		public virtual int getLineNumber()
		{
			return -1;
		}

		/// <summary>Get the column number of the node within its source document entity.</summary>
		/// <returns>-1, as this information is not available for a fleeting node</returns>
		public virtual int getColumnNumber()
		{
			return -1;
		}

		/// <summary>Return an iteration over the nodes reached by the given axis from this node</summary>
		/// <param name="axisNumber">
		/// The axis to be iterated over
		/// </param>
		/// <returns>
		/// an AxisIterator that scans the nodes reachable via the axis
		/// </returns>
		public virtual AxisIterator iterateAxis(int axisNumber)
		{
			return iterateAxis(axisNumber, AnyNodeTest.getInstance());
		}

		/// <summary>Return an iteration over the nodes reached by the child:: axis from this node.</summary>
		/// <returns>an iteration over the children</returns>
		public virtual Generic.IEnumerable<NodeInfo> children()
		{
			return new Navigator.ChildrenAsIterable(this);
		}

		/// <summary>Return an iteration over the nodes reached by the child:: axis from this node,
		/// that satisfy a specified filter.</summary>
		/// <param name="filter">a predicate that all the nodes must satisfy</param>
		/// <returns>an iteration over the selected nodes</returns>
		public virtual Generic.IEnumerable<NodeInfo> children(NodePredicate filter)
		{
			return new Navigator.ChildrenAsIterable(this, filter);
		}

		public virtual AttributeMap attributes()
		{
			// Builds a fresh map from the attribute axis on each call, with no locations or
			// receiver options kept.
			AttributeMap atts = EmptyAttributeMap.getInstance();
			if (getNodeKind() == Type.ELEMENT)
			{
				AxisIterator attsIter = iterateAxis(AxisInfo.ATTRIBUTE);
				for (NodeInfo att; (att = (NodeInfo)attsIter.next()) != null; )
				{
					atts = atts.put(new AttributeInfo(NameOfNode.makeName(att), (SimpleType)att.getSchemaType(), att.getStringValue(
						), Loc.NONE, ReceiverOption.NONE));
				}
			}
			return atts;
		}

		public virtual ActiveSource asActiveSource()
		{
			return new NodeSource(this);
		}

		public virtual bool isId()
		{
			return false;
		}

		public virtual bool isIdref()
		{
			return false;
		}

		public virtual bool isNilled()
		{
			return false;
		}

		public virtual Genre getGenre()
		{
			return Genre.NODE;
		}

		public virtual Sequence makeRepeatable()
		{
			return this;
		}
	}
}
