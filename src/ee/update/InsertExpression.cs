using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Eej;
using Saxon.Eej.ee.validate;
using Saxon.Ejava;
using Saxon.Ejava.util;
using Saxon.Ejs;
using Saxon.Eej.ee.xtupdate;
using ExpressionVisitor = Saxon.Hej.expr.parser.ExpressionVisitor;
using Item = Saxon.Hej.om.Item;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.update
{
	/// <summary>
	/// A simplified insert expression in the XQuery Update Facility. This version of insert
	/// allows only a single kind of insertion (as-first-into, as-last-into, before, or after),
	/// and allows only a single target node.
	/// </summary>
	public class InsertExpression : BasicUpdatingExpression
	{
		/// <summary>
		/// The position codes are compared only for equality; any value other than the two below is
		/// handled as an insert into the target.
		/// </summary>
		private const int POSITION_BEFORE = Token.BEFORE;
		private const int POSITION_AFTER = Token.AFTER;
		/// <summary>
		/// Construction mode value that makes inserted attributes untypedAtomic and routes inserted
		/// content through a SkipValidator.
		/// </summary>
		private const int CONSTRUCTION_STRIP = 4;
		private const int OPTION_IS_ID = ReceiverOption.IS_ID;
		private const int OPTION_IS_IDREF = ReceiverOption.IS_IDREF;
		private const int OPTION_ALL_NAMESPACES = ReceiverOption.ALL_NAMESPACES;

		private readonly int position;
		private readonly int constructionMode;
		private readonly bool inheritNamespaces;
		private readonly bool preserveNamespaces;
		private readonly Operand sourceOp;
		private readonly Operand targetOp;

		/// <summary>
		/// Create an Insert Expression
		/// </summary>
		/// <param name="source">Expression that identifies what to insert</param>
		/// <param name="target">Expression that identifies the target node</param>
		/// <param name="position">Must be FIRST_INTO, LAST_INTO, BEFORE, or AFTER</param>
		/// <param name="constructionMode">Identifies whether type annotations should be
		/// preserved or set to untyped. The value 4 (STRIP) sets them to untyped</param>
		/// <param name="inherit">True if namespace bindings are to be inherited from the parent of
		/// the inserted nodes</param>
		/// <param name="preserve">True if namespace bindings on the inserted nodes are to be preserved</param>
		public InsertExpression(Expression source, Expression target, int position, int constructionMode, bool inherit, bool preserve)
		{
			// The source is evaluated later with iterate(), so it can deliver any number of
			// items; its nodes are copied, so they are absorbed.
			sourceOp = new Operand(this, source, new OperandRole(0, OperandUsage.ABSORPTION));
			targetOp = new Operand(this, target, OperandRole.INSPECT);
			this.position = position;
			this.constructionMode = constructionMode;
			this.inheritNamespaces = inherit;
			this.preserveNamespaces = preserve;
		}

		/**
		* Get the expression selecting the source nodes
		* @return the source expression
		*/

		public Expression getSourceExpression()
		{
			return sourceOp.getChildExpression();
		}

		public void setSourceExpression(Expression sourceExpression)
		{
			sourceOp.setChildExpression(sourceExpression);
		}

		/**
		* Get the expression selecting the target nodes
		* @return the target expression
		*/

		public Expression getTargetExpression()
		{
			return targetOp.getChildExpression();
		}

		public void setTargetExpression(Expression targetExpression)
		{
			targetOp.setChildExpression(targetExpression);
		}

		/**
		* Get the list of operands. Needed to support generic iteration over all operands
		*/

		public override IEnumerable<Operand> operands()
		{
			return operandList(sourceOp, targetOp);
		}

		/**
		* Perform type-checking of this expression
		*/

		public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
		{
			// Children are checked first so that both static checks below see the already
			// type-checked target.
			typeCheckChildren(visitor, contextInfo);
			TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
			RoleDiagnostic role0 = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "insert", 1);
			role0.setErrorCode("XUDY0027");
			// The first check reports an empty target as XUDY0027; only the second, which also
			// allows empty, decides the node-kind code.
			setTargetExpression(tc.staticTypeCheck(getTargetExpression(), SequenceType.NON_EMPTY_SEQUENCE, role0, visitor));
			RoleDiagnostic role1 = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "insert", 1);
			// Before/after targets and into-targets report a wrong target type under different
			// codes, matching the kind checks at run time.
			role1.setErrorCode((position == POSITION_BEFORE || position == POSITION_AFTER) ? "XUTY0006" : "XUTY0005");
			setTargetExpression(tc.staticTypeCheck(getTargetExpression(), SequenceType.OPTIONAL_NODE, role1, visitor));
			return this;
		}

		/**
		* Make a copy of this expression
		*/

		public override Expression copy(RebindingMap rebindings)
		{
			InsertExpression exp = new InsertExpression(getSourceExpression().copy(rebindings),
			                                            getTargetExpression().copy(rebindings),
			                                            position, constructionMode, inheritNamespaces, preserveNamespaces);
			ExpressionTool.copyLocationInfo(this, exp);
			return exp;
		}

		public override String getExpressionName()
		{
			return "insert";
		}

		/**
		* Diagnostic print of expression structure
		*/

		public override void export(ExpressionPresenter @out)
		{
			@out.startElement("insert", this);
			@out.emitAttribute("position", SaxonInsert.encodePosition(position));
			@out.emitAttribute("constructionMode", constructionMode + "");
			// The flags attribute holds "i" for inherit and "p" for preserve, so it is empty, "i",
			// "p" or "ip".
			Saxon.Ejava.lang.StringBuilder flags = new Saxon.Ejava.lang.StringBuilder(2);
			if (inheritNamespaces) {
				flags.append("i");
			}
			if (preserveNamespaces) {
				flags.append("p");
			}
			@out.emitAttribute("flags", flags.ToString());
			getSourceExpression().export(@out);
			getTargetExpression().export(@out);
			@out.endElement();
		}

		/**
		* Execute this updating expression, to add themselves to a pending update list
		*
		* @param context the dynamic evaluation context
		* @param pul     the pending update list to be augmented by this expression and its operands
		*/

		public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
		{
			// Holds the non-attribute items in source order; they are copied into one new tree
			// only after every attribute has been queued.
			IList<Item> constructedNodes = new List<Item>();
			NodeInfo target = (NodeInfo)getTargetExpression().evaluateItem(context);
			if (target == null) {
				XPathException xe = new XPathException("Target of insert expression must not be empty", "XUDY0027");
				xe.setLocation(getLocation());
				xe.setXPathContext(context);
				throw xe;
			}

			int targetKind = target.getNodeKind();
			if (position == POSITION_BEFORE || position == POSITION_AFTER) {
				switch (targetKind) {
					case Type.ELEMENT:
					case Type.TEXT:
					case Type.COMMENT:
					case Type.PROCESSING_INSTRUCTION:
						// OK
						break;
					default:
						XPathException xe = new XPathException("When inserting before or after a node, that node must be an element, text, comment, or processing-instruction node", "XUTY0006");
						xe.setLocation(getLocation());
						xe.setXPathContext(context);
						throw xe;
				}
			} else {
				// insert as last into, or insert as first into
				switch (targetKind) {
					case Type.ELEMENT:
					case Type.DOCUMENT:
						// OK
						break;
					default:
						XPathException xe = new XPathException("When inserting into a target node, that node must be an element or document node", "XUTY0005");
						xe.setLocation(getLocation());
						xe.setXPathContext(context);
						throw xe;
				}
			}
			// For before/after the inserted nodes become siblings of the target, so their parent
			// is the one that must be an element and mutable.
			NodeInfo newParent = (position == POSITION_BEFORE || position == POSITION_AFTER ? target.getParent() : target);
			// Only before/after can reach this point with no parent, because an into-target is
			// itself the parent.
			if (newParent == null) {
				XPathException xe = new XPathException("When inserting before or after a node, that node must have a parent", "XUDY0029");
				xe.setLocation(getLocation());
				xe.setXPathContext(context);
				throw xe;
			}
			if (!(newParent is MutableNodeInfo)) {
				XPathException xe = new XPathException("Target node of insert expression is not updateable", "SXUP0081");
				xe.setLocation(getLocation());
				xe.setXPathContext(context);
				throw xe;
			}
			// Becomes true at the first non-attribute, after which any further attribute raises
			// XUTY0004.
			bool contentSeen = false;
			SequenceIterator source = getSourceExpression().iterate(context);
			Item nextChild;
			while ((nextChild = source.next()) != null) {
				if (nextChild is NodeInfo && ((NodeInfo)nextChild).getNodeKind() == Type.ATTRIBUTE) {
					if (contentSeen) {
						XPathException xe = new XPathException(
								"Attributes must precede non-attributes in the list of nodes to be inserted", "XUTY0004");
						xe.setLocation(getLocation());
						xe.setXPathContext(context);
						throw xe;
					}
					if (newParent.getNodeKind() != Type.ELEMENT) {
						if (position == POSITION_BEFORE || position == POSITION_AFTER) {
							XPathException xe = new XPathException(
									"When inserting an attribute before or after a node, that node must have a parent and the parent must be an element", "XUDY0030");
							xe.setLocation(getLocation());
							xe.setXPathContext(context);
							throw xe;
						} else {
							XPathException xe = new XPathException(
									"When inserting an attribute into a target node, the target node must be an element", "XUTY0022");
							xe.setLocation(getLocation());
							xe.setXPathContext(context);
							throw xe;
						}
					}
					NodeInfo att = (NodeInfo)nextChild;
					SimpleType annotation;
					int properties = 0;
					// Stripping is used when asked for or when the new parent is untyped; in that
					// case the ID and IDREF flags are left clear.
					if (constructionMode == CONSTRUCTION_STRIP ||
							Untyped.getInstance().Equals(newParent.getSchemaType())) {
						annotation = BuiltInAtomicType.UNTYPED_ATOMIC;
					} else {
						annotation = (SimpleType)att.getSchemaType();
						// The && binds tighter than ||, so an attribute counts as an ID either
						// when it is marked as one or when it is xml:id.
						if (att.isId() || "id".Equals(att.getLocalPart()) &&
								NamespaceConstant.XML.Equals(att.getURI())) {
							properties |= OPTION_IS_ID;
						}
						if (att.isIdref()) {
							properties |= OPTION_IS_IDREF;
						}
					}
					try {
						// Each attribute becomes its own pending action on the new parent,
						// whatever the insert position, so attributes are never placed through the
						// InsertAction below.
						InsertAttributeAction iaa = new InsertAttributeAction(
								(MutableNodeInfo)newParent, NameOfNode.makeName(att),
								annotation, att.getStringValue(), properties, inheritNamespaces);
						iaa.setOriginator(this);
						((PendingUpdateListImpl)pul).add(iaa);
					} catch (XPathException e) {
						e.maybeSetLocation(getLocation());
						e.maybeSetContext(context);
						throw;
					}
				} else {
					contentSeen = true;
					constructedNodes.Add(nextChild);
				}
			}
			// With no content nodes nothing is queued here, so an insert made only of attributes
			// adds no InsertAction.
			if (constructedNodes.Count != 0) {
				// The builder comes from the new parent so that the copies are created in a tree
				// of the same implementation.
				Builder b = ((MutableNodeInfo)newParent).newBuilder();
				Controller controller = context.getController();
				b.setLineNumbering(controller.getConfiguration().isLineNumbering());
				PipelineConfiguration pipe = controller.makePipelineConfiguration();
				pipe.setHostLanguage(getPackageData().getHostLanguage());
				pipe.setXPathContext(context);
				b.setPipelineConfiguration(pipe);
				// Without stripping, the builder receives the content directly and the type
				// annotations are kept.
				Receiver stripper = b;
				if (constructionMode == CONSTRUCTION_STRIP ||
						Untyped.getInstance().Equals(newParent.getSchemaType())) {
					stripper = new SkipValidator(stripper);
				}
				TreeReceiver rec = new TreeReceiver(stripper);
				rec.setPipelineConfiguration(pipe);
				rec.open();
				// All content is wrapped in one temporary document; its children are then the
				// nodes to insert, in source order.
				rec.startDocument(0);
				// With preserve set, every in-scope namespace of each copied node is kept, not
				// only those it uses.
				int opts = preserveNamespaces ? OPTION_ALL_NAMESPACES : 0;
				foreach (Item item in constructedNodes) {
					rec.append(item, Loc.NONE, opts);
				}
				rec.endDocument();
				rec.close();
				var constructedNode = SequenceExtent.from(b.getCurrentRoot().iterateAxis(AxisInfo.CHILD));
				int len = constructedNode.getLength();
				NodeInfo[] sourceNodes = new NodeInfo[len];
				for (int n = 0; n < len; n++) {
					sourceNodes[n] = (NodeInfo)constructedNode.itemAt(n);
				}
				// The target, not the new parent, is passed because the action uses the position
				// to decide whether to insert relative to it or inside it.
				InsertAction ia = new InsertAction(sourceNodes, (MutableNodeInfo)target, position, inheritNamespaces);
				ia.setOriginator(this);
				((PendingUpdateListImpl)pul).add(ia);
			}
		}
	}
}
