using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.optim
{
    /// <summary>
    /// This expression returns nodes taken from a base sequence (rewritten as variable $vv)
    /// where the nodes satisfy a boolean predicate of the form $vv/a/b/c = $search, in which
    /// the predicate part (excluding the check that the node is in the base sequence) is true
    /// for at least one of the search values supplied.
    /// </summary>
    public sealed class IndexedFilterExpression : Expression
    {
        /// <summary>
        /// The operand that supplies the sequence to be filtered; its item type becomes the focus
        /// type for the use expression during type checking.
        /// </summary>
        private readonly Operand baseOp;
        private readonly Operand useOp;
        private readonly Operand searchOp;
        private readonly AtomicComparer comparer;
        private readonly bool convertUntypedToOther;

        /**
         * Construct the expression from a filter expression
         *
         * @param start the start of the path expression containing the indexable predicate (note that this is
         *          rewritten as variable $vv, because an epression can occur several times, but this variable must
         *          identify a unique variable binding
         * @param filter the filter expression, a comparison of the form $vv/a/b/c = expr
         * @param indexFirstOperand true if the first operand of the comparison is the one that will be indexed
         *    (that is, the $vv/a/b/c expression); false if it's the second (expr)
         */
        public IndexedFilterExpression (VariableReference start,
                                        ComparisonExpression filter,
                                        bool indexFirstOperand)
        {
            // The base is a focus-controlling select, so the use expression is evaluated with each
            // base item as the context item.
            baseOp = new Operand(this, start, OperandRole.FOCUS_CONTROLLING_SELECT);
            // Whichever side of the comparison is indexed becomes the use expression, and the
            // other side supplies the search values, so the comparison can be written either way
            // round.
            if (indexFirstOperand)
            {
                useOp = new Operand(this, filter.getLhsExpression(), FilterExpression.FILTER_PREDICATE);
                searchOp = new Operand(this, filter.getRhsExpression(), OperandRole.ATOMIC_SEQUENCE);
            }
            else
            {
                useOp = new Operand(this, filter.getRhsExpression(), FilterExpression.FILTER_PREDICATE);
                searchOp = new Operand(this, filter.getLhsExpression(), OperandRole.ATOMIC_SEQUENCE);
            }

            // The comparer and the untyped-conversion flag are taken from the original comparison
            // so that matching keeps the same semantics as the unindexed filter.
            comparer = filter.getAtomicComparer();
            convertUntypedToOther = filter.convertsUntypedToOther();
            // A global variable used as an index base is marked as indexed once; iterate() later
            // stores the searchable value back into its binding.
            if (start.getBinding() is GlobalVariable && !((GlobalVariable)start.getBinding()).isIndexedVariable())
            {
                ((GlobalVariable)start.getBinding()).setIndexedVariable();
            }
        }

        /**
         * Construct the expression from subexpressions
         *
         * @param base the start of the path expression containing the indexable predicate (note that this is
         *          rewritten as variable $vv, because an epression can occur several times, but this variable must
         *          identify a unique variable binding
         * @param use expression for the rest of the predicate, which may contain dependencies on the focus
         * @param search expression for the node values sought
         * @param comparer comparer for comparing the result of the "use" expression with the "search expression
         */
        public IndexedFilterExpression(Expression @base, Expression use, Expression search, AtomicComparer comparer, bool convertUntypedToOther)
        {
            baseOp = new Operand(this, @base, OperandRole.FOCUS_CONTROLLING_SELECT);
            useOp = new Operand(this, use, FilterExpression.FILTER_PREDICATE);
            searchOp = new Operand(this, search, OperandRole.ATOMIC_SEQUENCE);
            this.comparer = comparer;
            this.convertUntypedToOther = convertUntypedToOther;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(baseOp, useOp, searchOp);
        }

        public override ItemType getItemType()
        {
            return getBaseExpression().getItemType();
        }

        public Expression getBaseExpression()
        {
            return baseOp.getChildExpression();
        }

        public Expression getUseExpression()
        {
            return useOp.getChildExpression();
        }

        public Expression getSearchExpression()
        {
            return searchOp.getChildExpression();
        }

        public bool isConvertUntypedToOther()
        {
            return convertUntypedToOther;
        }

        public AtomicComparer getComparer()
        {
            return comparer;
        }

        /// <summary>
        /// The use expression is checked against the item type of the base, not the outer context,
        /// because it runs with each base item as the focus. The search expression keeps the outer
        /// context.
        /// </summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            // The base must be type-checked first, because its item type is read on the next line
            // to build the focus for the use expression.
            baseOp.typeCheck(visitor, contextInfo);
            ItemType it = getBaseExpression().getItemType();
            ContextItemStaticInfo cit = visitor.getConfiguration().makeContextItemStaticInfo(it, false);
            useOp.typeCheck(visitor, cit);
            searchOp.typeCheck(visitor, contextInfo);

            return this;
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType) {
		    // An index can only be reused when the base is a variable whose value can be stored.
		    // For any other base the expression is rewritten back into an ordinary filter.
		    if (!(getBaseExpression() is VariableReference)) {
			    // evaluating $B[P = E] ==> let $vv := E return $B[P = $vv]
			    if (ExpressionTool.dependsOnFocus(getSearchExpression())) {
				    LetExpression let = new LetExpression();
				    let.setVariableQName(
				    		new StructuredQName("vv", NamespaceConstant.SAXON_GENERATED_VARIABLE, "vv" + computeHashCode()));
				    let.setSequence(getSearchExpression());
				    let.setRequiredType(getSearchExpression().getStaticType());
				    Expression c2 = new GeneralComparisonEE(
				    		getUseExpression(), Token.EQUALS, new LocalVariableReference(let));
				    ItemType it = getBaseExpression().getItemType();
				    ContextItemStaticInfo cit = visitor.getConfiguration().makeContextItemStaticInfo(it, false);
				    c2 = c2.typeCheck(visitor, cit);
				    let.setAction(new FilterExpression(getBaseExpression(), c2));
				    ExpressionTool.copyLocationInfo(this, let);
				    return let.optimize(visitor, contextItemType);
			    } else {
				    // With no focus dependency, the search expression can stay inside the
				    // predicate unchanged.
				    Expression f2 = new GeneralComparisonEE(getUseExpression(), Token.EQUALS, getSearchExpression());
				    ItemType it = getBaseExpression().getItemType();
				    ContextItemStaticInfo cit = visitor.getConfiguration().makeContextItemStaticInfo(it, false);
				    f2 = f2.typeCheck(visitor, cit);
				    return new FilterExpression(getBaseExpression(), f2).optimize(visitor, contextItemType);
			    }
		    }
		    return this;
	    }

        /// <summary>
        /// Only iterate() is implemented, so the evaluator must not call evaluateItem or process
        /// here.
        /// </summary>
        public override int getImplementationMethod()
        {
            // Supports only iterate().
            return ITERATE_METHOD;
        }

        /**
         * Copy an expression. This makes a deep copy.
         *
         * @return the copy of the original expression
         * @param rebindings
         */
        public override Expression copy(RebindingMap rebindings)
        {
            IndexedFilterExpression ife2 = new IndexedFilterExpression(
                    getBaseExpression().copy(rebindings),
                    getUseExpression().copy(rebindings),
                    getSearchExpression().copy(rebindings),
                    comparer,
                    convertUntypedToOther);
            ExpressionTool.copyLocationInfo(this, ife2);
            return ife2;
        }

        /**
         * Determine the cardinality of the result
         */

        protected internal override int computeCardinality() {
            return
                StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        /**
         * Compute the special properties of this expression. These properties are denoted by a bit-significant
         * integer, possible values are in class {@link StaticProperties}. The "special" properties are properties
         * other than cardinality and dependencies, and most of them relate to properties of node sequences, for
         * example whether the nodes are in document order.
         *
         * @return the special properties, as a bit-significant integer
         */

        protected internal override int computeSpecialProperties() {
        Expression p = getBaseExpression();
        return p.getSpecialProperties();
    }


        /**
         * Add a representation of this expression to a PathMap. The PathMap captures a map of the nodes visited
         * by an expression in a source tree.
         *
         * @param pathMap         the PathMap to which the expression should be added
         * @param pathMapNodeSet  ignored
         * @return the pathMapNode representing the focus established by this expression, in the case where this
         *         expression is the first operand of a path expression or filter expression
         */
        public override PathMap.PathMapNodeSet addToPathMap(PathMap pathMap, PathMap.PathMapNodeSet pathMapNodeSet) {
            PathMap.PathMapNodeSet target = getBaseExpression().addToPathMap(pathMap, pathMapNodeSet);
            getUseExpression().addToPathMap(pathMap, target);
            getSearchExpression().addToPathMap(pathMap, target);
            return target;
        }

        /**
         * Is this expression the same as another expression?
         */

        public override bool Equals(Object other)
        {
            if (other is IndexedFilterExpression)
            {
                IndexedFilterExpression fe = (IndexedFilterExpression)other;
                // The comparer and flag are part of equality because the same operands with a
                // different collation or conversion rule can select different items.
                return getBaseExpression().isEqual(fe.getBaseExpression()) &&
                        getUseExpression().isEqual(fe.getUseExpression()) &&
                        getSearchExpression().isEqual(fe.getSearchExpression()) &&
                        comparer.Equals(fe.comparer) &&
                        convertUntypedToOther == fe.convertUntypedToOther;
            }
            return false;
        }

        /**
         * get HashCode for comparing two expressions
         */

        protected internal override int computeHashCode()
        {
            // In C#, + binds tighter than ^, so the name hash is added to the base hash before the
            // XOR. The comparer is not hashed; that is allowed, because equal expressions still
            // give equal hash codes.
            return "IndexedFilterExpression".GetHashCode() +
                     getBaseExpression().GetHashCode() ^
                     getUseExpression().GetHashCode() ^
                     getSearchExpression().GetHashCode();
        }


        public override SequenceIterator iterate(XPathContext context)
        {
            SearchableValue base0;
            Expression baseExp = getBaseExpression();
            // For a variable base, the evaluated value is replaced in its slot by a
            // SearchableValue. Later evaluations then find the same object and reuse the indexes
            // it holds.
            if (baseExp is VariableReference)
            {
                // Optimization for the case where the base sequence is indeed a variable reference.
                // We first check whether the variable has already been indexed; then whether it has
                // been evaluated; if not, we try to evaluate it (typically as a "push"). This is the
                // "smart" variable binding.
                Sequence baseSeq = ((VariableReference)baseExp).evaluateVariable(context);
                if (baseSeq is EmptySequence)
                {
                    return EmptyIterator.emptyIterator();
                }
                // The value was indexed by an earlier evaluation, so its cached indexes are
                // reused.
                if (baseSeq is SearchableValue)
                {
                    base0 = (SearchableValue)baseSeq;
                }
                else
                {
                    // The value is materialised once and written back into the local slot or
                    // global binding. Without this write-back, every evaluation would rebuild the
                    // index.
                    base0 = SearchableValue.makeSearchableValue(baseSeq.iterate());
                    // If we have already evaluated the components and sorted them, all well and good.
                    // Otherwise, we evaluate them once (hopefully as a push), sort them (which is the
                    // key thing that differentiates this IndexedFilterExpression from the underlying
                    // FilterExpression), and save the sorted sequence in the relevant slot.
                    Binding binding = ((VariableReference)baseExp).getBinding();
                    if (binding is LocalBinding)
                    {
                        context.setLocalVariable(((LocalBinding)binding).getLocalSlotNumber(), base0);
                    }
                    else if (binding is GlobalVariable)
                    {
                        context.getController().getBindery(((GlobalVariable)binding).getPackageData()).setGlobalVariable((GlobalVariable)binding, base0);
                    }
                }
            }
            else
            {
                // A base that is not a variable cannot be cached, so a fresh searchable value and
                // index are built on every call.
                base0 = SearchableValue.makeSearchableValue(baseExp.iterate(context));
            }
            // An empty base returns at once, without evaluating the search expression, so errors
            // in the search expression are not raised in that case.
            if (base0.getLength() == 0)
            {
                return EmptyIterator.emptyIterator();
            }
            // The comparer is bound to the dynamic context, and its collator is what builds and
            // looks up the string keys.
            AtomicComparer comp = comparer.provideContext(context);
            SequenceIterator searchIter = getSearchExpression().iterate(context);
            return base0.findItems(getUseExpression(), searchIter, convertUntypedToOther, false, comp, context);
        }

        /// <summary>
        /// Focus dependencies of the use expression are relative to base items, not to the caller's
        /// focus, so they are masked out. Only the bits in the mask pass through.
        /// </summary>
        public override int computeDependencies() {
            // variables and filter predicates on the base expression might have
            // dependencies, but they can be ignored because they have already been
            // taken into account in other ways
            int dependencies = getBaseExpression().getDependencies() | getSearchExpression().getDependencies();
            int useDependencies = getUseExpression().getDependencies();
            return dependencies | (useDependencies & 993);
        }

        public override String getExpressionName()
        {
            return "indexedFilter";
        }

        /// <summary>
        /// The search expression is exported after base and use, and the "u" flag appears only when
        /// untyped values convert to the other operand's type.
        /// </summary>
        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("indexedFilter2", this);
            @out.emitAttribute("comp", comparer.save());
            if (convertUntypedToOther)
            {
                @out.emitAttribute("flags", "u");
            }
            @out.setChildRole("base");
            getBaseExpression().export(@out);
            @out.setChildRole("use");
            getUseExpression().export(@out);
            @out.setChildRole("search");
            getSearchExpression().export(@out);
            @out.endElement();
        }

        /**
         * Return a string representation of this expression.
         * We could reasonably return the result of re-constructing an XPath expression, but
         * that would be confusing when debugging because it would be hard to distinguish this
         * expression from the original expression on which it was based when displaying expressions
         * tagged with line numbers.
         *
         * @return a representation of the expression as a string
         */

        public override String toShortString()
        {
            return getBaseExpression().toShortString() +
                    "[(:indexed:)" + getUseExpression().toShortString() + "=" + getSearchExpression().toShortString() + "]";
        }
    }
}
