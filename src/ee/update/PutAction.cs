using System.Collections.Generic;
using Saxon.Eej.ee.validate;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.query;
using Saxon.Hej.trace;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update {
    /// <summary>
    /// A single pending update action, against a specified target node (ordinarily in a query's in-memory
    /// or temporary tree).
    /// </summary>
    public class PutAction : PendingUpdateAction {
        /// <summary>
        /// The node whose subtree is serialized when the action is applied. It need not be a
        /// mutable node, since it is only read.
        /// </summary>
        private readonly NodeInfo node;
        /// <summary>
        /// Taken as given and passed to StreamResult, with no resolution or checking here, so any
        /// problem with the location appears only when apply() runs.
        /// </summary>
        private readonly string outputUri;

        /// <summary>
        /// Phase: we don't want to check the results until all other updates are complete
        /// </summary>
        public const int PHASE = 6;

        /// <summary>
        /// Create a put action - a later stage in query updating, which actually writes
        /// the modified document to the file system.
        /// </summary>
        /// <param name="node">the node to be written</param>
        /// <param name="outputUri">the location where it is to be written</param>
        public PutAction(NodeInfo node, string outputUri) {
            this.node = node;
            this.outputUri = outputUri;
        }

        /**
         * Perform the update action that has been prepared.
         *
         * @param context the XPath dynamic evaluation context: may be used, for example, for logging or tracing
         * @param affectedRootSet the set of tree roots that are affected by updates so far
         * @throws XPathException if this update is found to conflict with another pending update
         */
        public override void apply(XPathContext context, ISet<MutableNodeInfo> affectedRootSet) {
            // Serializes the node to the output URI using the executable's primary serialization
            // properties, so the output follows the query's declared serialization settings and
            // not any per-call ones. Nothing is added to affectedRootSet, because writing a
            // document does not change any tree.
            Result destination = new StreamResult(outputUri);
            Properties properties = context.getController().getExecutable().getPrimarySerializationProperties()
                .getProperties();
            // Runs at phase 6, after every other phase, so the document written here already
            // reflects all renames, replacements and value changes in the same pending update
            // list.
            QueryResult.serialize(node, destination, properties);
        }

        /**
         * After processing constituent expressions to create pending update list(s), we attempt
         * to merge the lists. The merge is permitted only if there is no conflict. For example, it is
         * an error to delete a node while inserting into it. In XQuery Update, static analysis ensures
         * that no query will be processed that contains conflicting updates, and so we don't have to
         * worry about detecting conflicts at this stage.
         *
         * The XQuery Update specification defines a partial ordering over update primitives. This
         * method uses the "phase" numbers: all update actions have a phase number, and every apply() method
         * for an update with a lower phase number must be evaluated before the apply() method of an
         * update with a higher phase number.
         *
         * @return the base node identifying the target of the update (or one of the targets), for
         * error reporting purposes
         */
        public override NodeInfo getTargetNode() {
            // Used to identify the action in error reports; it is the node to be written, not the
            // destination.
            return node;
        }

        /**
         * After processing constituent expressions to create pending update list(s), we attempt
         * to merge the lists. The merge is permitted only if there is no conflict. For example, it is
         * an error to delete a node while inserting into it. In XQuery Update, static analysis ensures
         * that no query will be processed that contains conflicting updates, and so we don't have to
         * worry about detecting conflicts at this stage.
         *
         * The XQuery Update specification defines a partial ordering over update primitives. This
         * method uses the "phase" numbers: all update actions have a phase number, and every apply() method
         * for an update with a lower phase number must be evaluated before the apply() method of an
         * update with a higher phase number.
         *
         * @return the apply phase for this update action
         */
        public override int getApplyPhase() {
            // Phase 6 is the highest phase number in these files, so the put runs after all phases
            // 0 to 4.
            return PHASE;
        }
    }
}
