using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Hej.tree.iter;
using Saxon.Impl.Helpers;
using Saxon.Eej.xsltextn.pedigree;

namespace Saxon.Eej.xsltextn.instruct
{
    /**
     * An expression implementing the saxon:deep-update instruction
     * <p>This class is just for the <code>saxon:deep-update</code> instruction</p>
     */

    public class DeepUpdate : Instruction
    {

        /// <summary>
        /// The select and action operands are evaluated with a focus that iterates over roots and
        /// selected items, not over the caller's context.
        /// </summary>
        private readonly Operand rootOp;
        private readonly Operand selectOp;
        private readonly Operand actionOp;

        /**
         * Create a saxon:deep-update instruction
         *
         * @param root  the root value
         * @param select the expression selecting the items to be updated
         * @param action the expression computing the replacement value
         */

        public DeepUpdate(Expression root, Expression select, Expression action)
        {
            rootOp = new Operand(this, root, OperandRole.INSPECT);
            selectOp = new Operand(this, select, OperandRole.FOCUS_CONTROLLED_ACTION);
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
        }

        /**
         * Get the expression used to compute the root value
         *
         * @return the root value expression
         */
        public Expression getRootExpression()
        {
            return rootOp.getChildExpression();
        }

        /**
         * Get the expression used to select the node to be updated
         *
         * @return the select expression
         */
        public Expression getSelectExpression()
        {
            return selectOp.getChildExpression();
        }

        /**
         * Get the expression used to compute the replacement value
         *
         * @return the action expression
         */
        public Expression getActionExpression()
        {
            return actionOp.getChildExpression();
        }

        /**
         * Set the expression used to compute the root value
         *
         * @param expr the new expression used to compute the root value
         */
        public void setRootExpression(Expression expr)
        {
            rootOp.setChildExpression(expr);
        }

        /**
         * Set the expression used to select the node to be updated
         *
         * @param expr the new select expression
         */
        public void setSelectExpression(Expression expr)
        {
            selectOp.setChildExpression(expr);
        }

        /**
         * Set the expression used to compute the replacement value
         *
         * @param expr the new action expression
         */
        public void setActionExpression(Expression expr)
        {
            actionOp.setChildExpression(expr);
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(new Operand[] { rootOp, selectOp, actionOp });
        }

        public override int getInstructionNameCode() { return 259; }

        /**
         * Perform type checking of the root, select and action expressions
         *
         * @return this instruction
         */

        public override Expression typeCheck(Hej.expr.parser.ExpressionVisitor visitor, Hej.expr.parser.ContextItemStaticInfo contextInfo)
        {
            rootOp.typeCheck(visitor, contextInfo);
            // Select is checked with the root's item type as its context item, and action with the
            // select's item type.
            ContextItemStaticInfo e2info = new ContextItemStaticInfo(getRootExpression().getItemType(), false);
            selectOp.typeCheck(visitor, e2info);
            ContextItemStaticInfo e3info = new ContextItemStaticInfo(getSelectExpression().getItemType(), false);
            actionOp.typeCheck(visitor, e3info);
            TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
            RoleDiagnostic role0 = new RoleDiagnostic(RoleDiagnostic.INSTRUCTION, "deep-update/root", 0);
            // Root and select must produce function items, which covers maps and arrays;
            // makeRootWithPedigree depends on this restriction.
            SequenceType sem = SequenceType.FUNCTION_ITEM_SEQUENCE;
            setRootExpression(tc.staticTypeCheck(getRootExpression(), sem, role0, visitor));
            RoleDiagnostic role1 = new RoleDiagnostic(RoleDiagnostic.INSTRUCTION, "deep-update/select", 0);
            setSelectExpression(tc.staticTypeCheck(getSelectExpression(), sem, role1, visitor));
            RoleDiagnostic role2 = new RoleDiagnostic(RoleDiagnostic.INSTRUCTION, "deep-update/action", 0);
            setActionExpression(tc.staticTypeCheck(getActionExpression(), SequenceType.ANY_SEQUENCE, role2, visitor));
            return this;
        }

        /**
         * Copy an expression. This makes a deep copy.
         *
         * @return the copy of the original expression
         * @param rebindings variables that need to be re-bound
         */

        public override Expression copy(RebindingMap rebindings)
        {
            DeepUpdate d = new DeepUpdate(getRootExpression().copy(rebindings),
                getSelectExpression().copy(rebindings),
                getActionExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, d);
            return d;
        }

        public override ItemType getItemType()
        {
            // The result type is taken to be the root's type, because each root is replaced by an
            // updated copy of the same kind.
            return getRootExpression().getItemType();
        }

        /**
         * Evaluate this instruction
         */

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            // Each root is wrapped with a root pedigree so that the maps and arrays reached from
            // it by select carry their position.
            SequenceIterator roots = MappingIterator.map(getRootExpression().iterate(context),
                new SequenceMapper.Lambda(item => SingletonIterator.makeIterator(makeRootWithPedigree(item))));
            XPathContext roote = context.newMinorContext();
            FocusIterator det = roote.trackFocus(roots);
            Item root;
            while ((root = det.next()) != null)
            {
                // One rebuilt root is written to the output for each input root, in input order.
                Item newRoot = processRootItem(root, roote);
                output.append(newRoot);
            }
            return null;
        }

        private static Item makeRootWithPedigree(Item root) {
            if (root is MapItem) {
                return new PedigreeMapItem((MapItem)root);
            } 
            else if (root is ArrayItem) {
                return new PedigreeArrayItem((ArrayItem)root);
            } 
            // Restriction should already have been imposed statically
            return null;
        }

        private Item processRootItem(Item root, XPathContext c2)
        {
            // Keys are compared by reference. Each original container maps to the newest copy
            // built from it, so several updates under the same parent build on each other instead
            // of each starting again from the original.
            IdentityHashMap<Item,Item> replacedObjects = new IdentityHashMap<Item, Item>();
            XPathContext c3 = c2.newMinorContext();
            FocusIterator det = c3.trackFocus(getSelectExpression().iterate(c2));
            Item item;
            while ((item = det.next()) != null)
            {
                // Only items reached through a pedigreed root can be updated; anything else raises
                // a dynamic error.
                if (!(item is PedigreeValue)) {
                    if (item is MapItem) {
                        throw new XPathException("saxon:deep-update: selected item is a map with no pedigree");
                    } else if (item is ArrayItem) {
                        throw new XPathException("saxon:deep-update: selected item is an array with no pedigree");
                    } else {
                        throw new XPathException("saxon:deep-update: selected value " + Err.depict(item) + " is an instance of " +
                                                 SequenceTool.getItemType(item, c2.getConfiguration().getTypeHierarchy())
                                                 + " (expected a map/array with pedigree)");
                    }
                }
                // Action runs with the selected item as its context item, and its result replaces
                // that item.
                GroundedValue newRootItem = SequenceTool.toGroundedValue(getActionExpression().iterate(c3));
                Pedigree step = ((PedigreeValue) item).getPedigree();
                PedigreeValue container = step.getContainer();
                GroundedValue newRoot = newRootItem;
                // Walks up to the root, rewriting each container. For example, updating $r?a?b
                // first puts the new value under key b in map a, then puts the new a under key a
                // in root r.
                while (container != null) {
                    Item modifiable = (Item)container;
                    // A container already rebuilt by an earlier selected item is taken from its
                    // latest copy, so that earlier change is kept.
                    if (replacedObjects.ContainsKey((Item)container)) {
                        modifiable = MapUtils.Get(replacedObjects, (Item)container);
                    }
                    if (modifiable is ArrayItem) {
                        newRoot = ((ArrayItem) modifiable).put(step.getIndex(), newRoot);
                    } else if (modifiable is MapItem) {
                        newRoot = ((MapItem) modifiable).addEntry(step.getKey(), newRoot);
                    }
                    MapUtils.Put(replacedObjects, (Item)container, (Item)newRoot);
                    // The modified copy is also mapped, so a later lookup that reaches the copy
                    // itself still gives the newest version.
                    MapUtils.Put(replacedObjects, modifiable, (Item)newRoot);
                    step = container.getPedigree();
                    container = step.getContainer();
                }
                // After the walk, newRoot is the rebuilt root. The loop keeps the rebuilt root
                // from the last selected item, or the pedigreed input root when nothing was
                // selected.
                root = (Item)newRoot;
            }
            return root;
        }

        public override void export(ExpressionPresenter destination)
        {
            destination.startElement("deepUpdate", (Expression)this);
            destination.setChildRole("root");
            getRootExpression().export(destination);
            destination.setChildRole("select");
            getSelectExpression().export(destination);
            destination.setChildRole("action");
            getActionExpression().export(destination);
            destination.endElement();
        }

    }
}
