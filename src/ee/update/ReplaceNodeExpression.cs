using System;
using System.Collections.Generic;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Type = Saxon.Hej.type.Type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update {
    /**
 * Implements the XQuery Update "replace node" expression.
 */
    public class ReplaceNodeExpression : BasicUpdatingExpression {
        private readonly Operand targetOp;

        private readonly Operand replacementOp;

        private readonly int constructionMode;

        private readonly bool inheritNamespaces;

        public ReplaceNodeExpression(Expression target, Expression replacement,
            int constructionMode, bool inheritNamespaces) {
            targetOp = new Operand(this, target, OperandRole.INSPECT);
            // The replacement operand is absorbed as a sequence of nodes, since
            // evaluatePendingUpdates() iterates it as a sequence of nodes and copies them.
            replacementOp = new Operand(this, replacement, new OperandRole(0, OperandUsage.ABSORPTION));
            this.constructionMode = constructionMode;
            this.inheritNamespaces = inheritNamespaces;
        }

        public Expression getTargetExp() {
            return targetOp.getChildExpression();
        }

        public void setTargetExp(Expression targetExpression) {
            targetOp.setChildExpression(targetExpression);
        }

        public Expression getReplacementExp() {
            return replacementOp.getChildExpression();
        }

        public void setReplacementExp(Expression replacement) {
            replacementOp.setChildExpression(replacement);
        }

        public override IEnumerable<Operand> operands() {
            return operandList(targetOp, replacementOp);
        }

        /**
         * Perform type-checking of an expression and its subexpressions.
         * <p>
         * This is the second phase of static optimization. This method checks statically that the types
         * of the components of the expression are consistent with the requirements of the context in
         * which the expression is used. It is possible that as a result of this check, top-level type errors
         * will be detected. These should be prepared in such a way as to be reported dynamically if the
         * expression is actually evaluated.</p>
         * <p>
         * It may also throw errors if the type checking analysis detects that a particular component of the
         * expression will always fail to deliver a result of the correct type, or that it will never return
         * anything at all apart from an error condition. These cases are not errors in themselves, since the
         * expression might never actually be executed: any error that arises will be reported only if an attempt
         * is made to evaluate it.</p>
         * <p>
         * This method is responsible for adding conversion operations to the expression tree where
         * necessary. For example, if the expression requires a parameter that is constrained to be numeric,
         * and the actual value supplied has declared type xs:string, then the type checking process
         * will allow it, adding a call to the number() function to effect the implicit conversion.</p>
         * <p>
         * This method should call visitor.typeCheck() to check each subexpression.</p>
         * <p>
         * This process may lead to an eventual result that is neither the original expression nor one of
         * its subexpressions. (For example, an implicit call such as data(X) in XPath 3.0 must appear explicitly
         * in XPath 2.0.)</p>
         *
         * @param visitor            an expression visitor
         * @param contextInfo Information about the intance item when the expression is used
         *                           as a filter predicate; otherwise set to null.
         * @return the original expression, rewritten if necessary to perform the required type checking
         *         and conversions.
         * @throws XPathException if this expresion will always fail at run-time
         */
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo) {
            typeCheckChildren(visitor, contextInfo);
            TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
            RoleDiagnostic role2 = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "replace", 0);
            role2.setErrorCode("XUDY0027");
            // An empty target is rejected first with XUDY0027, before the single-node check would
            // let it through. The same order is used for rename.
            setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.NON_EMPTY_SEQUENCE, role2, visitor));

            RoleDiagnostic role1 = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "replace", 0);
            role1.setErrorCode("XUTY0008");
            // This requires at most one node and reports XUTY0008. The replacement expression is
            // not type-checked here.
            setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.OPTIONAL_NODE, role1, visitor));


            return this;
        }

        /**
         * Copy an expression. This makes a deep copy.
         *
         * @return the copy of the original expression
         * @param rebindings variables that need to be re-bound
         */
        public override Expression copy(RebindingMap rebindings) {
            ReplaceNodeExpression rep = new ReplaceNodeExpression(
                getTargetExp().copy(rebindings), getReplacementExp().copy(rebindings),
                constructionMode, inheritNamespaces);
            ExpressionTool.copyLocationInfo(this, rep);
            return rep;
        }

        public override void export(ExpressionPresenter @out) {
            @out.startElement("replaceNodes", this);
            // The construction mode is written as its integer value.
            @out.emitAttribute("constructionMode", constructionMode + "");

            if (inheritNamespaces) {
                @out.emitAttribute("flags", "i");
            }

            getTargetExp().export(@out);
            getReplacementExp().export(@out);
            @out.endElement();
        }

        public override void evaluatePendingUpdates(
            XPathContext context, PendingUpdateList pul) {
            IList<Item> list = new List<Item>();

            NodeInfo target = (NodeInfo)getTargetExp().evaluateItem(context);

            // This check is repeated at run time because evaluateItem() can still return null,
            // meaning an empty target.
            if (target is null) {
                XPathException err = new XPathException("Target of replace expression must not be empty", "XUDY0027");
                err.setLocation(getLocation());
                throw err;
            }

            switch (target.getNodeKind()) {
                case Type.NAMESPACE: {
                    XPathException err = new XPathException("Target of replace expression must not be a namespace node", "XUTY0008");
                    err.setLocation(getLocation());
                    throw err;
                }
                case Type.DOCUMENT: {
                    XPathException err = new XPathException("Target of replace expression must not be a document node", "XUTY0008");
                    err.setLocation(getLocation());
                    throw err;
                }
            }

            NodeInfo parent = target.getParent();
            // A node without a parent cannot be replaced, since the replacement must be placed in
            // the same parent.
            if (parent is null) {
                XPathException err = new XPathException(
                    "Target node of replace expression has no parent", "XUDY0009");
                err.setLocation(getLocation());
                throw err;
            }

            if (!(parent is MutableNodeInfo)) {
                XPathException err = new XPathException(
                    "Target node of replace expression is not updateable", "SXUP0081");
                err.setLocation(getLocation());
                throw err;
            }

            // Attribute targets build a new attribute map. Every other target is replaced by nodes
            // copied into the parent's tree.
            if (target.getNodeKind() == Type.ATTRIBUTE) {
                SequenceIterator iter = getReplacementExp().iterate(context);
                AttributeMap newAttlist = EmptyAttributeMap.getInstance();
                Item item;
                while ((item = iter.next()) != null) {
                    if (!(item is NodeInfo && ((NodeInfo)item).getNodeKind() == Type.ATTRIBUTE)) {
                        XPathException err = new XPathException(
                            "The replacement nodes for an attribute must all be attributes", "XUTY0011");
                        err.setLocation(getLocation());
                        throw err;
                    }

                    NodeInfo att = (NodeInfo)item;
                    int properties = 0;
                    SimpleType type;
                    // The attributes are made untyped when validation is stripped or when the
                    // parent element is untyped. In that case no ID or IDREF properties are set.
                    if (constructionMode == Validation.STRIP || Untyped.getInstance().Equals(parent.getSchemaType())) {
                        type = BuiltInAtomicType.UNTYPED_ATOMIC;
                    }
                    else {
                        type = (SimpleType)att.getSchemaType();
                        // xml:id counts as an ID even without a schema type that says so.
                        if (att.isId() || (att.getLocalPart().Equals("id") &&
                                           att.getURI().Equals("http://www.w3.org/XML/1998/namespace"))) {
                            properties |= ReceiverOptions.IS_ID;
                        }

                        if (att.isIdref()) {
                            properties |= ReceiverOptions.IS_IDREF;
                        }
                    }

                    // Each put() returns a new map, so the result has to be reassigned. If two
                    // replacement attributes share a name, the later one is kept in the map.
                    newAttlist = newAttlist.put(
                        new Saxon.Hej.om.AttributeInfo(
                            NameOfNode.makeName(att), type, att.getStringValue(), Loc.NONE, properties));
                }

                ReplaceAttributeAction action = new ReplaceAttributeAction(
                    parent, target, newAttlist, inheritNamespaces);
                action.setOriginator(this);
                ((PendingUpdateListImpl)pul).add(action);
            }
            else {
                SequenceIterator iter = getReplacementExp().iterate(context);
                Item item;
                while ((item = iter.next()) != null) {
                    // Non-attribute targets accept any items except attribute nodes. Atomic values
                    // are collected too and become content when the replacement is built.
                    if (item is NodeInfo && ((NodeInfo)item).getNodeKind() == Type.ATTRIBUTE) {
                        XPathException err = new XPathException(
                            "An attribute node cannot replace a node that is not itself an attribute", "XUTY0010");
                        err.setLocation(getLocation());
                        throw err;
                    }

                    list.Add(item);
                }

                // An empty replacement deletes the target. No builder is needed because there is
                // nothing to copy.
                if (list.Count == 0) {
                    try {
                        NodeInfo[] repl = new NodeImpl[0];
                        ReplaceNodeAction action = new ReplaceNodeAction(
                            repl, (MutableNodeInfo)target, inheritNamespaces);
                        action.setOriginator(this);
                        ((PendingUpdateListImpl)pul).add(action);
                    }
                    catch (XPathException err) {
                        err.maybeSetLocation(getLocation());
                        err.maybeSetContext(context);
                        throw;
                    }
                }
                else {
                    // The replacement is built with the parent's own builder, so the new nodes are
                    // of the tree type that replace() can attach.
                    Builder builder = ((MutableNodeInfo)parent).newBuilder();
                    Controller controller = context.getController();
                    builder.setLineNumbering(controller.getConfiguration().isLineNumbering());
                    PipelineConfiguration pipe = controller.makePipelineConfiguration();
                    pipe.setXPathContext(context);
                    pipe.setHostLanguage(getPackageData().getHostLanguage());
                    builder.setPipelineConfiguration(pipe);
                    Receiver receiver = builder;
                    if (constructionMode == Validation.STRIP || Untyped.getInstance().Equals(parent.getSchemaType())) {
                        // When the result must be untyped, type annotations are stripped while the
                        // replacement is copied.
                        receiver = new SkipValidator(receiver);
                    }

                    TreeReceiver r2 = new TreeReceiver(receiver);
                    r2.setPipelineConfiguration(pipe);
                    r2.open();
                    // The items are copied under a temporary document node, and its children
                    // become the replacement nodes. Adjacent atomic values or text may be merged
                    // into fewer nodes than there were items.
                    r2.startDocument(0);
                    foreach (Item it in list) {
                        // All namespaces are copied with each node, so the copies keep the
                        // bindings they had in the source.
                        r2.append(it, Loc.NONE, ReceiverOptions.ALL_NAMESPACES);
                    }

                    r2.endDocument();
                    r2.close();
                    GroundedValue val = SequenceTool.toGroundedValue(builder.getCurrentRoot().iterateAxis(AxisInfo.CHILD));
                    int size = val.getLength();
                    NodeInfo[] nodeArray = new NodeInfo[size];
                    for (int i = 0; i < size; i++) {
                        nodeArray[i] = (NodeInfo)val.itemAt(i);
                    }

                    try {
                        ReplaceNodeAction action = new ReplaceNodeAction(nodeArray, (MutableNodeInfo)target,
                            inheritNamespaces);
                        action.setOriginator(this);
                        ((PendingUpdateListImpl)pul).add(action);
                    }
                    catch (XPathException err) {
                        err.maybeSetLocation(getLocation());
                        err.maybeSetContext(context);
                        throw;
                    }
                }
            }
        }

        public override String getExpressionName() {
            return "replaceNode";
        }
    }
}
