using System;
using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.type;
using Type = Saxon.Hej.type.Type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update {
    /**
 * Implements the XQUery Update "rename" expression
 */
    public class RenameExpression : BasicUpdatingExpression {
        private readonly NamespaceResolver nsContext;

        private readonly string defaultNamespace;

        private readonly Operand nameOp;

        private readonly Operand targetOp;

        private readonly bool inheritNamespaces;

        public RenameExpression(Expression target, Expression name, NamespaceResolver nsContext,
            string defaultNamespace, bool inherit) {
            // The name operand must yield a single atomic value such as a string, untypedAtomic or
            // QName, which evaluatePendingUpdates() converts into a QName.
            nameOp = new Operand(this, name, OperandRole.SINGLE_ATOMIC);
            targetOp = new Operand(this, target, OperandRole.INSPECT);
            this.nsContext = nsContext;
            // A null default namespace is stored as an empty string, so later code can test its
            // length without checking for null.
            this.defaultNamespace = defaultNamespace == null ? "" : defaultNamespace;
            inheritNamespaces = inherit;
        }

        public Expression getTargetExp() {
            return targetOp.getChildExpression();
        }

        public void setTargetExp(Expression targetExpression) {
            targetOp.setChildExpression(targetExpression);
        }

        public Expression getNameExp() {
            return nameOp.getChildExpression();
        }

        public void setNameExp(Expression nameExpression) {
            nameOp.setChildExpression(nameExpression);
        }

        public override IEnumerable<Operand> operands() {
            // The target comes before the name, matching the order used when the expression is
            // exported.
            return operandList(targetOp, nameOp);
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
            // Children are type-checked first so the static checks below see their inferred types.
            typeCheckChildren(visitor, contextInfo);
            TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
            RoleDiagnostic role1 = new RoleDiagnostic(
                RoleDiagnostic.UPDATING_EXPR, "insert", 1);
            role1.setErrorCode("XUDY0027");
            // The first check rejects an empty target with XUDY0027. It must come before the
            // OPTIONAL_NODE check, which would otherwise accept an empty sequence.
            setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.NON_EMPTY_SEQUENCE, role1, visitor));

            role1 = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "rename", 0);
            role1.setErrorCode("XUTY0012");
            // The second check requires at most one node, reporting XUTY0012. Together with the
            // first check this means the target must be exactly one node.
            setTargetExp(tc.staticTypeCheck(getTargetExp(), SequenceType.OPTIONAL_NODE, role1, visitor));


            RoleDiagnostic role2 = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "rename", 1);
            role2.setErrorCode("XPTY0004");
            setNameExp(tc.staticTypeCheck(getNameExp(), SequenceType.SINGLE_ATOMIC, role2, visitor));
            TypeHierarchy th = visitor.getConfiguration().getTypeHierarchy();
            ItemType nameItem = getNameExp().getItemType();
            // This is a static error only when the name's type can never be a string,
            // untypedAtomic or QName. For example, an xs:integer name fails here, while
            // xs:anyAtomicType is left for the dynamic check.
            if (th.relationship(nameItem, BuiltInAtomicType.STRING) == Affinity.DISJOINT &&
                th.relationship(nameItem, BuiltInAtomicType.UNTYPED_ATOMIC) == Affinity.DISJOINT &&
                th.relationship(nameItem, BuiltInAtomicType.QNAME) == Affinity.DISJOINT) {
                XPathException err = new XPathException("The new name must be a string, QName, or untypedAtomic");
                err.setErrorCode("XPTY0004");
                err.setIsTypeError(true);
                err.setLocation(getLocation());
                throw err;
            }

            return this;
        }

        /**
         * Copy an expression. This makes a deep copy.
         *
         * @return the copy of the original expression
         * @param rebindings variables that need to be re-bound
         */
        public override Expression copy(RebindingMap rebindings) {
            // The namespace resolver and default namespace are shared with the copy rather than
            // duplicated, so both copies resolve prefixes the same way.
            RenameExpression rename = new RenameExpression(
                getTargetExp().copy(rebindings), getNameExp().copy(rebindings),
                nsContext, defaultNamespace, inheritNamespaces);
            ExpressionTool.copyLocationInfo(this, rename);
            return rename;
        }

        public override void export(ExpressionPresenter @out) {
            @out.startElement("rename", this);
            if (inheritNamespaces) {
                // The flag "i" records inherit-namespaces, so a reloaded expression keeps the same
                // setting.
                @out.emitAttribute("flags", "i");
            }

            getTargetExp().export(@out);
            getNameExp().export(@out);
            @out.endElement();
        }

        public override void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul) {
            NodeInfo node = (NodeInfo)getTargetExp().evaluateItem(context);
            // Only mutable trees can be renamed, which is why this fails with SXUP0081 rather than
            // a standard XQuery error code.
            if (!(node is MutableNodeInfo)) {
                XPathException err = new XPathException("Node to be renamed is not an updateable node", "SXUP0081");
                err.setLocation(getLocation());
                throw err;
            }

            int kind = node.getNodeKind();
            // Of all node kinds, only elements, attributes and processing instructions have names
            // that can be changed.
            if (kind != Type.ELEMENT && kind != Type.ATTRIBUTE && kind != Type.PROCESSING_INSTRUCTION) {
                XPathException err = new XPathException(
                    "Node to be renamed is not an element, attribute, or processing-instruction", "XUTY0012");
                err.setLocation(getLocation());
                throw err;
            }

            AtomicValue name = (AtomicValue)getNameExp().evaluateItem(context);

            string prefix;
            string localName;
            string uri;

            if (name is StringValue) {
                string cname = name.getStringValue();
                try {
                    // Splits a lexical QName; for example, "p:item" gives prefix "p" and local
                    // name "item". A malformed name becomes a dynamic error XQDY0074.
                    string[] parts = NameChecker.getQNameParts(cname);
                    prefix = parts[0];
                    localName = parts[1];
                }
                catch (QNameException ex) {
                    XPathException de = new XPathException("Invalid node name. " + ex.Message, "XQDY0074", getLocation());
                    de.setXPathContext(context);
                    throw de;
                }

                if (prefix.Length == 0) {
                    // Only elements take the default element namespace when they have no prefix.
                    // An unprefixed attribute or processing instruction gets no namespace.
                    uri = kind == Type.ELEMENT ? defaultNamespace : "";
                }
                else {
                    // Prefixes are resolved against the static namespace context of the rename
                    // expression, not against the target node's bindings.
                    uri = nsContext.getURIForPrefix(prefix, true);
                    if (uri == null) {
                        XPathException de = new XPathException("Undeclared prefix in new node name: " + prefix, "XQDY0074",
                            getLocation());
                        de.setXPathContext(context);
                        throw de;
                    }
                }
            }
            else if (name is QNameValue) {
                
                // A QName value already carries its URI and prefix, so no resolution is needed.
                localName = ((QNameValue)name).getLocalName();
                uri = ((QNameValue)name).getNamespaceURI();
                prefix = ((QNameValue)name).getPrefix();
            }
            else {
                XPathException err = new XPathException("Computed element name has incorrect type");
                err.setErrorCode("XPTY0004");
                err.setIsTypeError(true);
                err.setXPathContext(context);
                err.setLocation(getLocation());
                throw err;
            }

            // A name with no namespace cannot keep a prefix. For example, a QName built with
            // prefix "p" and an empty URI becomes the plain name "item".
            if (uri.Length == 0) {
                prefix = "";
            }

            // The prefix xmlns is reserved, so it is replaced by "x-xmlns" rather than used as a
            // binding.
            if (prefix.Equals("xmlns")) {
                prefix = "x-xmlns";
            }

            if (kind == Type.PROCESSING_INSTRUCTION) {
                // A processing-instruction target must be a plain NCName; any prefix or URI raises
                // XUDY0025.
                if (prefix.Length > 0 || uri.Length > 0) {
                    XPathException err = new XPathException(
                        "Processing instruction cannot be in a namespace");
                    err.setErrorCode("XUDY0025");
                    err.setIsTypeError(true);
                    err.setXPathContext(context);
                    err.setLocation(getLocation());
                    throw err;
                }
            }

            NodeName nodeName = new FingerprintedQName(prefix, uri, localName);
            NodeInfo parent = node;
            // For an attribute the binding is checked on the owning element, because attributes
            // hold no namespaces of their own.
            if (kind == Type.ATTRIBUTE) {
                parent = node.getParent();
            }
            else if (kind == Type.PROCESSING_INSTRUCTION) {
                // Processing instructions have no namespace binding that can conflict, so the
                // conflict check below is skipped for them.
                parent = null;
            }

            if (parent != null) {
                // we need to check that the new name doesn't conflict with an existing namespace binding
                if (kind == Type.ELEMENT || prefix.Length != 0) {
                    string existingUri = parent.getAllNamespaces().getURIForPrefix(prefix, true);
                    // A prefix with no binding, or one bound to an empty URI, does not conflict.
                    // Only a prefix already bound to a different non-empty URI raises XUDY0023.
                    if (existingUri != null && existingUri.Length != 0 && !existingUri.Equals(uri)) {
                        XPathException err = new XPathException(
                            "New name conflicts with existing namespace binding");
                        err.setErrorCode("XUDY0023");
                        err.setIsTypeError(true);
                        err.setXPathContext(context);
                        err.setLocation(getLocation());
                        throw err;
                    }
                }
            }

            try {
                RenameAction action = new RenameAction(node, nodeName, inheritNamespaces);
                action.setOriginator(this);
                ((PendingUpdateListImpl)pul).add(action);
            }
            catch (XPathException err) {
                // Errors from building or adding the action get this expression's location and
                // context only if they do not already have them.
                err.maybeSetLocation(getLocation());
                err.maybeSetContext(context);
                throw;
            }
        }

        public override String getExpressionName() {
            return "rename";
        }
    }
}
