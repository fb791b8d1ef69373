using System;
using Saxon.Impl.Helpers;
using System.Collections.Generic;
using System.Linq;

using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.util;
using Saxon.Hej.z;
using Saxon.Eej;
using Saxon.Eej.ee.validate;
using Saxon.Ejava;
using Saxon.Ejava.util;

using Item = Saxon.Hej.om.Item;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.update
{
	/// <summary>
	/// A PendingUpdateList is a list of PendingUpdate operations resulting from the evaluation of an
	/// updating expression.
	/// </summary>
	public class PendingUpdateListImpl : PendingUpdateList
	{

		/// <summary>
		/// Put actions go last, after all tree changes and attribute updates, and so write the
		/// final content.
		/// </summary>
		private const int PUT_PHASE = 6;

		/**
		 * Create an empty pending update list
		 */

		public PendingUpdateListImpl()
		{
		}

		/// <summary>
		/// Keyed by apply phase; a list is created the first time a phase is used.
		/// </summary>
		private readonly IntHashMap<IList<PendingUpdateAction>> lists = new IntHashMap<IList<PendingUpdateAction>>(7);
		/// <summary>
		/// Root nodes whose indexes are reset after the update and which can be revalidated.
		/// </summary>
		private readonly ISet<MutableNodeInfo> affectedTrees = new HashSet<MutableNodeInfo>();

		// The following sets record the nodes affected by an updating action of a given kind, to check
		// for violations of the rule that only one action of a given kind can be applied to a given node
		private readonly ISet<NodeInfo> renamedNodes = new HashSet<NodeInfo>();
		private readonly ISet<NodeInfo> replacedNodes = new HashSet<NodeInfo>();
		private readonly ISet<NodeInfo> replacedValueNodes = new HashSet<NodeInfo>();
		/// <summary>
		/// Per target node, the namespace bindings added so far by this list, so that two updates
		/// adding different URIs for one prefix can be detected.
		/// </summary>
		private readonly IDictionary<NodeInfo, NamespaceMap> newNamespaceBindings = new Dictionary<NodeInfo, NamespaceMap>();
		private readonly ISet<String> putURIs = new HashSet<String>();
		/// <summary>
		/// Per element, every attribute change; these are checked together and applied after the
		/// phased actions.
		/// </summary>
		private readonly IDictionary<NodeInfo, IList<PendingUpdateAction>> attributeActions = new Dictionary<NodeInfo, IList<PendingUpdateAction>>();

		private readonly ISet<PackageData> packages = new HashSet<PackageData>();

		/**
		* Add an update action to the pending update list
		*
		* @param action the PendingUpdateAction to be added
		* @throws XPathException if an error is detected, e.g. creating a namespace binding that conflicts
		* with an existing namespace binding
		*/

		public void add(PendingUpdateAction action)
		{
			// A list for the phase is made even when the action later goes only to the attribute
			// map.
			int phase = action.getApplyPhase();
			if (lists.get(phase) == null) {
				lists.put(phase, new List<PendingUpdateAction>(4));
			}
			if (action is RenameAction) {
				if (!renamedNodes.Add(action.getTargetNode())) {
					throw conflict("rename", "XUDY0015", action.getTargetNode());
				}
				NodeName newName = ((RenameAction)action).getNewName();
				var nsCode = new NamespaceBinding(newName.getPrefix(), newName.getURI());
				NodeInfo target = action.getTargetNode();
				int nodeKind = target.getNodeKind();
				// An attribute rename is checked against its parent element and applied through
				// the attribute path, not the phase list.
				if (nodeKind == Type.ATTRIBUTE) {
					NodeInfo parent = target.getParent();
					if (parent != null) {
						addAttributeAction(parent, action);
					}
					target = parent;
				} else if (nodeKind == Type.PROCESSING_INSTRUCTION) {
					// Processing instruction names have no namespace, so no check is made against
					// a target.
					target = null;
				}
				checkForNamespaceConflict(target, nodeKind, nsCode, action);
				if (nodeKind != Type.ATTRIBUTE || target == null) {
					lists.get(phase).Add(action);
				}
			} else if (action is ReplaceNodeAction) {
				if (!replacedNodes.Add(action.getTargetNode())) {
					throw conflict("replace", "XUDY0016", action.getTargetNode());
				}
				lists.get(phase).Add(action);
			} else if (action is ReplaceAttributeAction) {
				NodeInfo element = action.getTargetNode();
				var oldAttribute = ((ReplaceAttributeAction) action).getOldAttribute();
				if (!replacedNodes.Add(oldAttribute)) {
					throw conflict("replace", "XUDY0016", oldAttribute);
				}
				addAttributeAction(element, action);
				SameNameTest sameNameAsOldAttt = new SameNameTest(oldAttribute);
				foreach (AttributeInfo newAtt in ((ReplaceAttributeAction) action).getNewAttributes()) {
					// A new attribute with the old attribute's name adds no new binding, so only
					// renamed replacements are checked.
					if (!sameNameAsOldAttt.matches(newAtt.getNodeName().getStructuredQName())) {
						NamespaceBinding nsCode = new NamespaceBinding(newAtt.getNodeName().getPrefix(), newAtt.getNodeName().getURI());
						checkForNamespaceConflict(element, Type.ATTRIBUTE, nsCode, action);
					}
				}
			} else if (action is ReplaceValueAction) {
				if (!replacedValueNodes.Add(action.getTargetNode())) {
					throw conflict("replace the value of", "XUDY0017", action.getTargetNode());
				}
				lists.get(phase).Add(action);
			} else if (action is InsertAttributeAction) {
				NodeName name = ((InsertAttributeAction)action).getAttributeName();
				var nsCode = new NamespaceBinding(name.getPrefix(), name.getURI());
				NodeInfo target = action.getTargetNode();
				addAttributeAction(target, action);
				checkForNamespaceConflict(target, Type.ATTRIBUTE, nsCode, action);
			} else if (action is InsertAction) {
				lists.get(phase).Add(action);
			} else if (action is DeleteAction) {
				NodeInfo target = action.getTargetNode();
				// A deleted attribute without a parent is not recorded anywhere, so deleting it
				// does nothing.
				if (target.getNodeKind() == Type.ATTRIBUTE) {
					NodeInfo parent = target.getParent();
					if (parent != null) {
						addAttributeAction(parent, action);
					}
				} else {
					lists.get(phase).Add(action);
				}
			} else if (action is PutAction) {
				lists.get(phase).Add(action);
			}
			// The originator must not be null here, as it supplies the package whose key indexes
			// are cleared after the update.
			packages.Add(action.getOriginator().getPackageData());
		}

		/**
		 * Register an update action for an attribute which requires subsequent validation.
		 * @param element the element to which the action is applied
		 * @param action the action to be applied
		 */

		private void addAttributeAction(NodeInfo element, PendingUpdateAction action)
		{
			IList<PendingUpdateAction> actions = Saxon.Impl.Helpers.MapUtils.ComputeIfAbsent(
					attributeActions, element, (k) => { return new List<PendingUpdateAction>(2); });
			actions.Add(action);
			packages.Add(action.getOriginator().getPackageData());
		}

		/**
		* Add a "put" action to the pending update list
		* @param node the node to be written
		* @param uri the id of the resource to be written to
		* @param originator an expression producing this action, for diagnostics
		*/

		public void addPutAction(NodeInfo node, string uri, Expression originator)
		{
			// Set.Add returns false when the URI is already present, which gives the duplicate
			// check for put.
			if (!putURIs.Add(uri)) {
				var err = new XPathException("Cannot put() two documents to the same URI (" + uri + ")");
				err.setErrorCode("XUDY0031");
				err.setIsTypeError(false);
				err.setLocation(originator.getLocation());
				throw err;
			}
			var action = new PutAction(node, uri);
			action.setOriginator(originator);
			add(action);
		}

		/**
		* Check whether an action would create a conflicting namespace binding on the target node
		* @param targetNode the node being updated
		* @param nodeKind the node kind of the target node
		* @param nsCode namespace prefix and URI
		* @param action the operation being performed
		* @throws XPathException in the event of an error
		*/

		private void checkForNamespaceConflict(NodeInfo targetNode, int nodeKind, NamespaceBinding nsCode, PendingUpdateAction action)
		{
			// Unprefixed attribute names bind no namespace and are not checked; for an element,
			// even the default namespace is checked.
			if (targetNode != null && (nodeKind == Type.ELEMENT || nsCode.getPrefix().Length != 0)) {
				// we are changing the name of an element, or the namespace binding of an attribute
				String prefix = nsCode.getPrefix();
				String uri = nsCode.getURI();
				String oldUri = targetNode.getAllNamespaces().getURI(prefix);
				// A prefix currently bound to an empty URI does not conflict with any new binding.
				if (oldUri != null && oldUri.Length != 0 && !oldUri.Equals(uri)) {
					var err = new XPathException(
							"An update action creates a namespace binding that conflicts with an existing namespace binding on the same target element");
					err.setErrorCode("XUDY0023");
					err.setIsTypeError(false);
					err.setLocation(action.getOriginator().getLocation());
					throw err;
				} else {
					NamespaceMap existing = Saxon.Impl.Helpers.MapUtils.Get(newNamespaceBindings, targetNode);
					if (existing == null) {
						existing = NamespaceMap.of(prefix, uri);
						Saxon.Impl.Helpers.MapUtils.Put(newNamespaceBindings, targetNode, existing);
					} else {
						var uriInExisting = existing.getURI(prefix);
						if (uriInExisting == null) {
							// The map's put returns a new map, so the result has to be stored
							// back.
							existing = existing.put(prefix, uri);
							Saxon.Impl.Helpers.MapUtils.Put(newNamespaceBindings, targetNode, existing);
						} else if (!uriInExisting.Equals(uri)) {
							var err = new XPathException(
									"Two updates create conflicting namespace bindings on the same target node");
							err.setErrorCode("XUDY0024");
							err.setIsTypeError(false);
							throw err;
						}
					}
				}
			}
		}

		/**
		* Generate an error when two action of the same kind involve the same node
		* @param action the kind of action being performed
		* @param errorCode the error code to be issued
		* @param node the node that was affected twice
		* @return the constructed (but not thrown) exception
		*/

		private XPathException conflict(String action, String errorCode, NodeInfo node)
		{
			int kind = node.getNodeKind();
			string kindName = NodeKindTest.describe(kind);
			if (kind == Type.ELEMENT) {
				kindName = Err.wrap(node.getDisplayName(), Err.ELEMENT) + " " + kindName;
			} else if (kind == Type.ATTRIBUTE) {
				kindName = Err.wrap(node.getDisplayName(), Err.ATTRIBUTE) + " " + kindName;
			}
			String msg = "Update conflict: two attempts to " + action + " the same " + kindName + " node";
			// Line -1 means the line is unknown, and then the location is left out.
			if (node.getLineNumber() != -1) {
				msg += ". Node at line " + node.getLineNumber() + " of " + node.getSystemId();
			}
			return new XPathException(msg, errorCode);
		}

		/**
		 * Check the attribute updates registered against each element, and record the affected trees
		 */

		private void finalCheck()
		{
			// Runs before any change, so a duplicate attribute name stops the whole list with
			// nothing applied.
			foreach (KeyValuePair<NodeInfo, IList<PendingUpdateAction>> entry in attributeActions) {
				var parent = (MutableNodeInfo) entry.Key;
				checkAttributeActions(parent, entry.Value);
				affectedTrees.Add((MutableNodeInfo)parent.getRoot());
			}
		}

		/**
		* Execute all the actions registered in a pending update list
		*
		* @param context the XPath dynamic evaluation context
		* @param validationMode the schema validation mode to be applied
		* @throws XPathException if any dynamic error occurs
		*/

		public void apply(XPathContext context, int validationMode)
		{
			lock (this) {
				finalCheck(); // for XUDY0021

				// Runs phases 0 to 5 only; phase 6, the put phase, is held back until the
				// attribute changes are done.
				for (int phase = 0; phase < 6; phase++) {
					var actions = lists.get(phase);
					if (actions != null) {
						foreach (PendingUpdateAction action in actions) {
							action.apply(context, affectedTrees);
						}
					}
				}

				foreach (KeyValuePair<NodeInfo, IList<PendingUpdateAction>> entry in attributeActions) {
					var parent = (MutableNodeInfo)entry.Key;
					// An element deleted in an earlier phase has its attribute changes skipped.
					if (!parent.isDeleted()) {
						applyAttributeActions(parent, entry.Value);
						affectedTrees.Add((MutableNodeInfo)parent.getRoot());
					}
				}

				foreach (MutableNodeInfo tree in affectedTrees) {
					if (tree is MutableDocumentInfo) {
						// Key indexes are cleared in every package that queued an action, because
						// any of them may have indexed the changed trees.
						foreach (PackageData pack in packages) {
							pack.getKeyManager().clearDocumentIndexes(tree.getTreeInfo());
						}
						((MutableDocumentInfo)tree).resetIndexes();
					}
				}

				// Validation runs after every tree change and before the puts, so the trees are
				// checked in their final state.
				if (validationMode == Validation.STRICT || validationMode == Validation.LAX) {
					foreach (MutableNodeInfo tree in affectedTrees) {
						var validator = new InSituValidator(tree, validationMode);
						validator.validate();
					}
				}

				IList<PendingUpdateAction> putList = lists.get(PUT_PHASE);
				if (putList != null) {
					foreach (PendingUpdateAction action in putList) {
						action.apply(context, affectedTrees);
					}
				}
			}
		}

		/**
		* Check that there aren't conflicting namespace changes, such as two duplicate attribute names within the
		* same element. Also check for XUDY0021 errors
		* @param element the element whose attributes are to be updated
		* @param actions the list of actions to be applied
		* @throws XPathException if problems are detected
		*/

		private void checkAttributeActions(MutableNodeInfo element, IList<PendingUpdateAction> actions)
		{
			// first, compute the attribute list after updating
			IDictionary<NodeName, int> attributes = new Dictionary<NodeName, int>();
			AxisIterator atts = ((NodeInfo)element).iterateAxis(AxisInfo.ATTRIBUTE);
			NodeInfo att;
			while ((att = (NodeInfo)atts.next()) != null) {
				// Each existing name starts at 1; the counts after all actions must never exceed
				// 1, or XUDY0021 is raised.
				Saxon.Impl.Helpers.MapUtils.Put(attributes, NameOfNode.makeName(att), 1);
			}
			foreach (PendingUpdateAction action in actions) {
				if (action is DeleteAction) {
					var name = NameOfNode.makeName(action.getTargetNode());
					var count = Saxon.Impl.Helpers.MapUtils.GetOrDefault(attributes, name, 0);
					// Counts never go below zero, so deleting and also replacing the same
					// attribute leaves a count of 0.
					if (count > 0) {
						Saxon.Impl.Helpers.MapUtils.Put(attributes, name, count - 1);
					}
				} else if (action is RenameAction) {
					NodeName name = NameOfNode.makeName(action.getTargetNode());
					var count = Saxon.Impl.Helpers.MapUtils.GetOrDefault(attributes, name, 0);
					if (count > 0) {
						Saxon.Impl.Helpers.MapUtils.Put(attributes, name, count - 1);
					}
					name = ((RenameAction)action).getNewName();
					count = Saxon.Impl.Helpers.MapUtils.GetOrDefault(attributes, name, 0);
					Saxon.Impl.Helpers.MapUtils.Put(attributes, name, count + 1);
				} else if (action is ReplaceAttributeAction) {
					NodeName name = NameOfNode.makeName(((ReplaceAttributeAction) action).getOldAttribute());
					var count = Saxon.Impl.Helpers.MapUtils.GetOrDefault(attributes, name, 0);
					if (count > 0) {
						Saxon.Impl.Helpers.MapUtils.Put(attributes, name, count - 1);
					}
					foreach (AttributeInfo newAtt in ((ReplaceAttributeAction) action).getNewAttributes()) {
						name = newAtt.getNodeName();
						count = Saxon.Impl.Helpers.MapUtils.GetOrDefault(attributes, name, 0);
						Saxon.Impl.Helpers.MapUtils.Put(attributes, name, count + 1);
					}
				} else if (action is InsertAttributeAction) {
					NodeName newName = ((InsertAttributeAction) action).getAttributeName();
					var count = Saxon.Impl.Helpers.MapUtils.GetOrDefault(attributes, newName, 0);
					Saxon.Impl.Helpers.MapUtils.Put(attributes, newName, count + 1);
				}
			}
			foreach (NodeName name in Saxon.Impl.Helpers.MapUtils.KeySet(attributes)) {
				int count = Saxon.Impl.Helpers.MapUtils.Get(attributes, name);
				if (count > 1) {
					throw new XPathException("After applying all updates, the element at " +
					                          Navigator.getPath(element) + " would have " +
					                          (count == 2 ? "two" : count.ToString()) + " attributes named " + name.getStructuredQName().getEQName(), "XUDY0021");
				}
			}
		}

		/**
		* Apply all the updates registered against a given element in the form of Attribute updates
		* @param element the element whose attributes are being updated
		* @param actions the list of updates to be applied
		* @throws XPathException if a dynamic error occurs
		*/

		private void applyAttributeActions(MutableNodeInfo element, IList<PendingUpdateAction> actions)
		{
			// First: the actions that delete an attribute
			foreach (PendingUpdateAction action in actions) {
				if (action is DeleteAction) {
					((MutableNodeInfo)action.getTargetNode()).delete();
				}
			}

			// Then: the actions that replace an attribute (we do this before renaming any attributes
			// to avoid transient name conflicts)
			foreach (PendingUpdateAction action in actions) {
				// Old attributes go before the renames, so that a rename to a replaced attribute's
				// name does not meet it.
				if (action is ReplaceAttributeAction) {
					// Delete the old attribute
					((MutableNodeInfo)((ReplaceAttributeAction)action).getOldAttribute()).delete();
				}
			}

			IDictionary<MutableNodeInfo, NodeName> addedAttributes = null;
			// To deal cleanly with a rename-rename swap, first do all the renaming to temporary names
			foreach (PendingUpdateAction action in actions) {
				if (action is RenameAction) {
					NodeName newName = ((RenameAction)action).getNewName();
					NodeName tempName = null;
					// If the new name is still in use, the attribute gets a free temporary name,
					// the given local name plus 1, 2, 3..., and is renamed to its real name
					// afterwards. For a swap of a and b, a becomes b1 and then b.
					if (element.getAttributeValue(newName.getURI(), newName.getLocalPart()) != null) {
						int i = 1;
						while (true) {
							String tryLocalName = newName.getLocalPart() + i;
							if (element.getAttributeValue(newName.getURI(), tryLocalName) == null) {
								tempName = new FingerprintedQName(
										newName.getPrefix(), newName.getURI(), tryLocalName);
								break;
							}
							i++;
						}
						if (addedAttributes == null) {
							addedAttributes = new Dictionary<MutableNodeInfo, NodeName>();
						}
						Saxon.Impl.Helpers.MapUtils.Put(addedAttributes, (MutableNodeInfo)action.getTargetNode(), newName);
						newName = tempName;
					}
					((MutableNodeInfo)action.getTargetNode()).rename(newName, ((RenameAction)action).isInheritNamespaces());
				}
			}

			// Names in use at the first pass have been freed by then, since the attributes that
			// held them were also renamed.
			if (addedAttributes != null) {
				foreach (KeyValuePair<MutableNodeInfo, NodeName> added in addedAttributes) {
					var attNodeOfElement = added.Key;
					NodeName name = added.Value;
					attNodeOfElement.rename(name, true);
				}
			}

			// Then: the actions that replace an attribute
			foreach (PendingUpdateAction action in actions) {
				if (action is ReplaceAttributeAction) {
					foreach (AttributeInfo a in ((ReplaceAttributeAction)action).getNewAttributes()) {
						element.addAttribute(a.getNodeName(), a.getType(), a.getValue(), 0, ((ReplaceAttributeAction)action).isInheritNamespaces());
					}
				}
			}

			// Then: the actions that insert an attribute
			foreach (PendingUpdateAction action in actions) {
				if (action is InsertAttributeAction) {
					var act = (InsertAttributeAction)action;
					element.addAttribute(act.getAttributeName(), act.getNewTypeCode(),
							act.getNewStringValue(), 0, ((InsertAttributeAction)action).isInheritNamespaces());
				}
			}

			// The element's type annotation is dropped after any change to its attributes.
			element.removeTypeAnnotation();
		}

		/**
		 * Get the trees affected by the changes in this PUL
		 * @return the root nodes of the trees that this PUL changes
		 */

		public ISet<MutableNodeInfo> getAffectedTrees()
		{
			return affectedTrees;
		}


	}
}
