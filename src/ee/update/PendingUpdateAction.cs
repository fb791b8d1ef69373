using System;
using Saxon.Impl.Helpers;
using System.Collections.Generic;
using System.Linq;

using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.z;
using Saxon.Eej;
using Saxon.Eej.ee.validate;
using Saxon.Ejava;
using Saxon.Ejava.lang;

using Item = Saxon.Hej.om.Item;

namespace Saxon.Eej.ee.update
{
	/**
	* A PendingUpdateAction represents a primitive action to be performed as part of "applying"
	* the pending update list
	*/

	public abstract class PendingUpdateAction
	{

		/// <summary>
		/// Read by the list while it registers the action, to record the package, so it has to be
		/// set before the action is added.
		/// </summary>
		internal Expression originator; // an expression that identifies the instruction invoking this action

		/**
		* Perform the update action
		* @param context The XPath evaluation context
		* @param affectedRootSet root nodes that are affected by the updates in this pending update list
		* @throws XPathException if dynamic errors occur
		*/

		public abstract void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet);

		/**
		* Get the target node of the update
		* @return the node being updated
		*/

		public abstract NodeInfo getTargetNode();

		/**
		* Get the "phase" in which the action is to be performed, expressed as an integer. The "apply" method of the
		* PUL will sort actions into the order of their application, using this value as the primary sort key.
		*
		* @return the "phase" in which the update is to be applied, represented as an integer between
		* 1 and 6. Within each phase, the order of updates is either implementation-dependent, or weakly
		* stable with respect to the order in which the updates were added to the PUL.
		*/

		public abstract int getApplyPhase();

		/**
		* Convert a name taken from a node into a free-standing fingerprinted name, retaining the
		* fingerprint if there is one. Other kinds of name are returned unchanged.
		* @param name the node name to adjust
		* @return the adjusted name
		*/

		protected internal NodeName fixNodeName(NodeName name)
		{
			// Only names bound to a node are rebuilt as free-standing names; all other NodeName
			// values are handed back unchanged.
			if (name is NameOfNode) {
				// The fingerprint is copied when there is one, so name comparisons that rely on it
				// go on working.
				if (name.hasFingerprint()) {
					return new FingerprintedQName(name.getPrefix(), name.getURI(), name.getLocalPart(),
					                               name.getFingerprint());
				} else {
					return new FingerprintedQName(name.getPrefix(), name.getURI(), name.getLocalPart());
				}
			} else {
				return name;
			}
		}

		/**
		* Get the expression that triggered this update action. Used for diagnostics.
		* @return the expression that was evaluated to create this action. May be null if not known.
		*/

		public Expression getOriginator()
		{
			return originator;
		}

		/**
		* Set the expression that triggered this update action. Used for diagnostics.
		* @param originator the expression that triggered this update action. May be null if not known.
		*/

		public void setOriginator(Expression originator)
		{
			this.originator = originator;
		}
	}

}
