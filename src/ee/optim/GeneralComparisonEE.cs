/*
 * Evaluates XPath general comparisons (such as "=" or "<" between two sequences) and rewrites some
 * of them at optimisation time. When the singleton operator is equality and the parent is not a
 * filter, optimize turns `$v = B` into `exists($v[. = B])`, where $v is a multi-valued variable
 * and B does not use the focus, so that the filter can later be indexed. At run time,
 * effectiveBooleanValue reads the first one or two items of each operand. From those it picks a
 * one-to-one, many-to-one or one-to-many scan, a nested loop for non-equality operators, or a hash
 * join for equality. Every pairwise test goes through CompareOneToOne, which also applies the
 * runtime type check when it is needed.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.optim
{
    /// <summary>
    /// Subclass of GeneralComparison that adds the indexing rewrite and a hash-join evaluation
    /// path. Copies and inverses stay of this subclass, so they keep the same behaviour.
    /// </summary>
    public class GeneralComparisonEE : GeneralComparison
    {
        public GeneralComparisonEE(Expression p0, int op, Expression p1)
            : base(p0, op, p1)
        {
        }

        /// <summary>
        /// Perform optimisation of an expression and its subexpressions.
        ///
        /// 
        /// <para>This is the third and final phase of static optimization.</para>
        /// 
        /// <para>This method is called after all references to functions and variables have been resolved
        /// to the declaration of the function or variable, and after all type checking has been done.</para>
        /// </summary>
        /// <param name="visitor">an expression visitor</param>
        /// <param name="contextItemType">the static type of "." at the point where this expression is invoked.</param>
        /// <returns>the original expression, or an equivalent indexed filter expression</returns>
        /// <exception cref="XPathException">if an error is discovered during expression
        /// rewriting</exception>
        public override Expression optimize(
            ExpressionVisitor visitor,
            ContextItemStaticInfo contextItemType)
        {
            // Only equality is rewritten, because an index can only look up equal values. The
            // parent test also stops the `. = B` comparison created below from being rewritten
            // again, since its parent is always the new FilterExpression.
            if (singletonOperator == Token.FEQ &&
                !(getParentExpression() is FilterExpression)) {
                // If A is evaluated many times, then it can often be useful to create an index for A using a filter
                // expression of the form A[B = $x]. We only do this if A is not already a filter expression, because it's
                // more efficient to have all the predicates in one filter expression.
                Expression lhs = getLhsExpression();
                Expression rhs = getRhsExpression();
                // First tries the left operand as the indexed sequence, then the right one. For
                // example, `$x = $nodes` becomes `exists($nodes[. = $x])`; this is valid because
                // general equality gives the same answer with its operands swapped.
                Expression fe = TryIndexedComparison(lhs, rhs);
                if (fe != null) {
                    // The rewritten tree is new and has no static type information yet. It is
                    // type-checked before it is optimised, so the filter and the exists call can
                    // go through their own optimisations, including indexing.
                    return fe.typeCheck(visitor, contextItemType)
                        .optimize(visitor, contextItemType);
                }

                fe = TryIndexedComparison(rhs, lhs);
                if (fe != null) {
                    return fe.typeCheck(visitor, contextItemType)
                        .optimize(visitor, contextItemType);
                }
            }

            // No rewrite applied, so the comparison is optimised as an ordinary general
            // comparison.
            return base.optimize(visitor, contextItemType);
        }

        private Expression TryIndexedComparison(Expression lhs, Expression rhs)
        {
            // Three conditions must all hold. The operand must be a variable reference, so its
            // value is fixed and an index over it can be reused. It must allow more than one item,
            // since a singleton gains nothing from an index. The other operand must not depend on
            // the focus, because inside the predicate "." becomes each item of the variable rather
            // than the outer context item.
            if (lhs is VariableReference && Cardinality.allowsMany(lhs.getCardinality()) && (rhs.getDependencies() &
                                                                                             StaticProperty
                                                                                                 .DEPENDS_ON_FOCUS) ==
                0) {
                // The new comparison puts the context item on the left and uses the general EQUALS
                // operator, so the predicate keeps general-comparison semantics.
                Expression test = new GeneralComparisonEE(
                    new ContextItemExpression(), Token.EQUALS, rhs);
                Expression filter = new FilterExpression(lhs, test);
                // A general comparison is true exactly when some item of the sequence matches,
                // which is the same as the filtered sequence being non-empty.
                return SystemFunction.makeCall(
                    "exists", getRetainedStaticContext(), new Expression[] { filter });
            }

            // Null tells optimize that this operand order cannot be rewritten.
            return null;
        }

        /// <summary>
        /// Copy an expression. This makes a deep copy.
        /// </summary>
        /// <param name="rebindings">variables whose references need to be rebound</param>
        /// <returns>the copy of the original expression</returns>
        public override Expression copy(RebindingMap rebindings)
        {
            // Both operands are copied deeply with the same rebindings, so variable references
            // inside the copy point at the rebound declarations.
            GeneralComparisonEE gc2 = new GeneralComparisonEE(
                getLhsExpression().copy(rebindings),
                @operator,
                getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, gc2);
            // The comparer, singleton operator, runtime-check flag and comparison cardinality
            // already held by this instance are carried over, so the copy compares values the same
            // way as the original.
            gc2.setRetainedStaticContext(getRetainedStaticContext());
            gc2.comparer = comparer;
            gc2.singletonOperator = singletonOperator;
            gc2.runtimeCheckNeeded = runtimeCheckNeeded;
            gc2.comparisonCardinality = comparisonCardinality;

            return gc2;
        }

        /// <param name="context">The context in which the expression is to be evaluated</param>
        /// <returns>the result of the comparison: true or false</returns>
        public override bool effectiveBooleanValue(XPathContext context)
        {
            // Operands are evaluated lazily. If the left operand is empty, the right operand is
            // never evaluated at all.
            SequenceIterator iter1 = getLhsExpression().iterate(context);

            Item item1 = iter1.next();
            if (item1 == null) {
                return false;
            }

            // The right iterator is created only after the left one has produced at least one
            // item.
            SequenceIterator iter2 = getRhsExpression().iterate(context);

            Item item2 = iter2.next();
            if (item2 == null) {
                // Closing the unfinished left iterator releases it early, because no further items
                // are needed.
                iter1.close();
                return false;
            }

            // The casts rely on both operands delivering atomic values. A match on the very first
            // pair ends the evaluation without reading any more input.
            if (CompareOneToOne((AtomicValue)item1, (AtomicValue)item2, context)) {
                // shortcut processing if the first pair matches
                iter1.close();
                iter2.close();
                return true;
            }

            // Peeking a second right-hand item tells whether the right operand is a singleton. If
            // it is, the first left item has already been tested against it, so the scan continues
            // from the next left item.
            Item item2b = iter2.next();
            if (item2b == null) {
                // many-to-one comparison
                return CompareManyToOne(iter1, (AtomicValue)item2, context);
            }

            // The right operand has at least two items. If the left one has only one, the
            // remaining pairs are item1 with item2b and then item1 with the rest of iter2. For
            // example, `(1) = (2,3,1)` tests 1 against 2, then 1 against 3, and then finds 1 in
            // the rest.
            Item item1b = iter1.next();
            if (item1b == null) {
                if (CompareOneToOne((AtomicValue)item1, (AtomicValue)item2b, context)) {
                    iter1.close();
                    iter2.close();
                    return true;
                }

                return CompareOneToMany((AtomicValue)item1, iter2, context);
            }

            // Both operands are multi-valued

            if (singletonOperator != Token.FEQ) {
                // Ordering operators cannot use hashing. The whole right operand is buffered in a
                // list, because it must be rescanned once for every left item.
                List<AtomicValue> rhsValues = new List<AtomicValue> { (AtomicValue)item2, (AtomicValue)item2b };
                AtomicValue rv;
                while ((rv = (AtomicValue)iter2.next()) != null) {
                    rhsValues.Add(rv);
                }

                // Re-attaches the two left items already consumed, so the nested loop sees the
                // left sequence from its start.
                SequenceIterator lhsAll = PrependTwo(item1, item1b, iter1);
                AtomicValue lv;
                while ((lv = (AtomicValue)lhsAll.next()) != null) {
                    foreach (AtomicValue r in rhsValues) {
                        if (CompareOneToOne(lv, r, context)) {
                            lhsAll.close();
                            return true;
                        }
                    }
                }

                return false;
            }

            // Equality with several items on both sides uses a hash join. This makes the cost
            // proportional to the sum of the sequence lengths rather than their product.
            return HashJoin(PrependTwo(item1, item1b, iter1), PrependTwo(item2, item2b, iter2), context, comparer);
        }

        private static SequenceIterator PrependTwo(Item first, Item second, SequenceIterator rest)
        {
            // Position 1 places the two items ahead of the first item of rest, so the iterator
            // yields first, second, and then the remainder.
            return new InsertBefore.InsertIterator(rest, new TwoItemIterator(first, second), 1);
        }

        private bool CompareOneToOne(AtomicValue lhsValue, AtomicValue rhsValue, XPathContext context)
        {
            // runtimeCheckNeeded means static typing could not prove the two operand types
            // comparable. In that case each pair is checked here and an incomparable pair raises
            // type error XPTY0004.
            if (runtimeCheckNeeded && !UType.isGenerallyComparable(lhsValue.getUType(), rhsValue.getUType())) {
                XPathException e = new XPathException(
                    "Cannot compare " + Type.displayTypeName(lhsValue) + " to " + Type.displayTypeName(rhsValue));
                e.setErrorCode("XPTY0004");
                e.setLocation(getLocation());
                e.setIsTypeError(true);
                throw e;
            }

            // provideContext gives the comparer access to the dynamic context before the shared
            // comparison routine applies the singleton operator.
            return compare(lhsValue, singletonOperator, rhsValue, comparer.provideContext(context), false, context,
                getRetainedStaticContext());
        }

        private bool CompareManyToOne(SequenceIterator lhsIter, AtomicValue rhsValue, XPathContext context)
        {
            AtomicValue lhsValue;
            // Stops at the first match and closes the left iterator. If no item matches, the
            // iterator is already exhausted, so it needs no close.
            while ((lhsValue = (AtomicValue)lhsIter.next()) != null) {
                if (CompareOneToOne(lhsValue, rhsValue, context)) {
                    lhsIter.close();
                    return true;
                }
            }

            return false;
        }

        private bool CompareOneToMany(AtomicValue lhsValue, SequenceIterator rhsIter, XPathContext context)
        {
            AtomicValue rhsValue;
            // Mirror of CompareManyToOne, scanning the right operand against a single left value.
            while ((rhsValue = (AtomicValue)rhsIter.next()) != null) {
                if (CompareOneToOne(lhsValue, rhsValue, context)) {
                    rhsIter.close();
                    return true;
                }
            }

            return false;
        }

        private bool HashJoin(SequenceIterator iter1, SequenceIterator iter2, XPathContext context,
            AtomicComparer comparer)
        {
            // Either input being empty means no pair can match. The other iterator is then closed,
            // because it will not be read.
            AtomicValue item1 = (AtomicValue)iter1.next();
            if (item1 == null) {
                iter2.close();
                return false;
            }

            AtomicValue item2 = (AtomicValue)iter2.next();
            if (item2 == null) {
                iter1.close();
                return false;
            }

            // The conversion rules, bound comparer and implicit timezone are fetched once and
            // reused for every item in the join.
            ConversionRules converter = context.getConfiguration().getConversionRules();
            AtomicComparer comparer2 = comparer.provideContext(context);
            int comparisonImplicitTimezone = context.getImplicitTimezone();

            // All numeric types collapse to NUMERIC, so an integer 1 and a double 1.0e0 fall into
            // the same key space.
            UType item1Type = item1.getItemType().getUType();
            if (UType.NUMERIC.subsumes(item1Type)) {
                item1Type = UType.NUMERIC;
            }

            UType item2Type = item2.getItemType().getUType();
            if (UType.NUMERIC.subsumes(item2Type)) {
                item2Type = UType.NUMERIC;
            }

            // Work out the common types to which untypedAtomic values will be cast
            UType cType;
            // The common type cType is chosen from the first item of each side only. For example,
            // untypedAtomic "1" against xs:integer 5 gives NUMERIC. Two untypedAtomic items give
            // UNTYPED_ATOMIC, which compares as strings. xs:string against untypedAtomic gives
            // xs:string.
            if (item1Type.Equals(item2Type)) {
                cType = item1Type;
            } else if (item1Type.Equals(UType.UNTYPED_ATOMIC)) {
                cType = item2Type;
            } else {
                cType = item1Type;
            }

            StringConverter stringConverter;
            if (cType.Equals(UType.NUMERIC)) {
                // When the common type is numeric, untypedAtomic values are cast to xs:double.
                stringConverter = converter.getStringToDoubleConverter();
            } else {
                // Otherwise the cast target is the built-in atomic type that corresponds to cType.
                stringConverter = ((BuiltInAtomicType)cType.toItemType()).getStringConverter(converter);
            }

            StringCollator collator = comparer.getCollator();
            // Match keys include the collator and the implicit timezone, so equal keys mean equal
            // under this comparison. table1 is always allocated, while table2 and the waiting
            // lists are created only when first needed. The waiting lists hold items that are
            // untypedAtomic or not of cType; these cannot be found by key and must be compared
            // pair by pair.
            HashSet<AtomicMatchKey> table1Collated = new HashSet<AtomicMatchKey>(20);
            HashSet<AtomicMatchKey> table2Collated = null;
            IList<AtomicValue> waiting1Untyped = null;
            IList<AtomicValue> waiting2Untyped = null;

            bool input1Complete = false;
            // Each pass through the loop takes one item from each side that still has input. A new
            // item first probes the other side's table, and is then stored in its own table only
            // if the other side still has items left to probe it.
            bool input2Complete = false;

            do

            {
                if (!input1Complete) {
                    UType actualItemType = item1Type;
                    AtomicValue actualItem = item1;

                    // An untypedAtomic item is cast to cType before its key is built. A failed
                    // cast raises FORG0001.
                    if (actualItemType.Equals(UType.UNTYPED_ATOMIC) && !cType.Equals(UType.UNTYPED_ATOMIC)) {
                        actualItemType = cType;
                        ConversionResult result =
                            stringConverter.convertString(actualItem.getUnicodeStringValue());
                        if (result is ValidationFailure) {
                            XPathException err = new XPathException(
                                "Failure converting untypedAtomic value to " + cType + " during comparison operation. " +
                                ((ValidationFailure)result).getMessage(), "FORG0001", context);
                            err.setLocation(getLocation());
                            throw err;
                        }

                        actualItem = (AtomicValue)result;
                    }

                    if (actualItemType.Equals(cType)) {
                        // The key is first probed against the right-hand table. A hit means some
                        // pair is equal, so both inputs are closed and the result is true.
                        AtomicMatchKey amk1 = actualItem.getXPathMatchKey(collator, comparisonImplicitTimezone);

                        // Remember this value, so that it can be probed for items in the other sequence
                        if (table2Collated != null && table2Collated.Contains(amk1)) {
                            // probe for new item hits existing item: it's a match
                            iter1.close();
                            iter2.close();
                            return true;
                        }
                        else if (!input2Complete) {
                            // Once the right input is finished, nothing can probe table1 any more,
                            // so the key is not stored.
                            table1Collated.Add(amk1);
                        }
                    }
                    else if (!cType.Equals(UType.UNTYPED_ATOMIC) &&
                             !UType.isPossiblyComparable(actualItemType, cType, false)) {
                        // An item whose type differs from cType, and which cannot possibly compare
                        // with it, is a type error. The check is skipped when cType is
                        // untypedAtomic.
                        XPathException err = new XPathException(
                            "Cannot compare " + actualItemType + " to " + cType,
                            "XPTY0004", context);
                        err.setLocation(getLocation());
                        throw err;
                    }

                    // If the original types were not the same (which includes the case where item1IsUntypedAtomic) then
                    // we may have to do some additional comparisons. In this case either the values in the other sequence
                    // include untypedAtomic values, or we have chosen to look for two possible key values for untypedAtomic
                    // value in the two different sequences. For example, suppose $A = ("1", "D2018-08-01"), and $B has type
                    // (xs:date|xs:double)*. In this case the untypedAtomic value "1" needs to be cast to both a double and
                    // a date, and the check for equality carried out in both cases.

                    if (!item1Type.Equals(cType) && waiting2Untyped != null) {
                        // A left item not of cType is compared directly with each saved right item
                        // of another type. The comparison itself handles any untypedAtomic
                        // casting. A failure is reported as FORG0001 when either side is
                        // untypedAtomic, and as XPTY0004 otherwise.
                        foreach (AtomicValue v2 in waiting2Untyped) {
                            try {
                                if (compare(item1, Token.FEQ, v2, comparer2, false, context,
                                    getRetainedStaticContext())) {
                                    return true;
                                }
                            }
                            catch (XPathException xpe) {
                                BuiltInAtomicType t1 = item1.getPrimitiveType();
                                BuiltInAtomicType t2 = v2.getPrimitiveType();
                                XPathException err;
                                if (t1.Equals(BuiltInAtomicType.UNTYPED_ATOMIC)) {
                                    err = new XPathException(
                                        "Cannot convert untypedAtomic value to type of second operand (" + t2 + ")");
                                    err.setErrorCode("FORG0001");
                                }
                                else if (t2.Equals(BuiltInAtomicType.UNTYPED_ATOMIC)) {
                                    err = new XPathException(
                                        "Cannot convert untypedAtomic value to type of first operand (" + t1 + ")");
                                    err.setErrorCode("FORG0001");
                                }
                                else {
                                    err = new XPathException("Cannot compare " + t1 + " to " + t2);
                                    err.setErrorCode("XPTY0004");
                                }

                                err.setXPathContext(context);
                                err.setLocation(getLocation());
                                throw err;
                            }
                        }
                    }

                    // untypedAtomic items are saved even when cType is itself untypedAtomic. For
                    // example, if the left side is all untyped and a later right item is xs:date,
                    // that date item is compared against each saved untyped item.
                    if (!item1Type.Equals(cType) || item1Type.Equals(UType.UNTYPED_ATOMIC)) {
                        // We need to save this value for comparison with values of the original type in the other sequence
                        if (!input2Complete) {
                            if (waiting1Untyped == null) {
                                waiting1Untyped = new List<AtomicValue>(10);
                            }

                            // Items are saved only while the right input may still supply values
                            // to compare them against.
                            waiting1Untyped.Add(item1);
                        }
                    }

                    // Advances the left side and recomputes its type, folding numeric types into
                    // NUMERIC as before.
                    item1 = (AtomicValue)iter1.next();
                    if (item1 == null) {
                        input1Complete = true;
                    }
                    else {
                        item1Type = item1.getItemType().getUType();
                        if (UType.NUMERIC.subsumes(item1Type)) {
                            item1Type = UType.NUMERIC;
                        }
                    }
                }

                // Now do the equivalent processing for the other input sequence, (usually) adding values to table2

                if (!input2Complete) {
                    // Mirror of the left-hand processing. Here table1 is probed, and table2 is
                    // filled only while the left input is unfinished.
                    UType actualItemType = item2Type;
                    AtomicValue actualItem = item2;

                    if (actualItemType.Equals(UType.UNTYPED_ATOMIC) && !cType.Equals(UType.UNTYPED_ATOMIC)) {
                        actualItemType = cType;
                        ConversionResult result =
                            stringConverter.convertString(actualItem.getUnicodeStringValue());
                        if (result is ValidationFailure) {
                            XPathException err = new XPathException(
                                "Failure converting untypedAtomic value to " + cType + " during comparison operation. " +
                                ((ValidationFailure)result).getMessage(), "FORG0001", context);
                            err.setLocation(getLocation());
                            throw err;
                        }

                        actualItem = (AtomicValue)result;
                    }

                    if (actualItemType.Equals(cType)) {
                        AtomicMatchKey amk = actualItem.getXPathMatchKey(collator, comparisonImplicitTimezone);
                        // table1 was allocated at the start, so it can be probed without a null
                        // check.
                        if (table1Collated.Contains(amk)) {
                            // new item hits existing item -> we've finished
                            iter1.close();
                            iter2.close();
                            return true;
                        }
                        else if (!input1Complete) {
                            // Remember it, so that it can be probed for items in the other sequence
                            if (table2Collated == null) {
                                table2Collated = new HashSet<AtomicMatchKey>(20);
                            }

                            // table2 is created on first use, because it stays unused if the left
                            // input ends first.
                            table2Collated.Add(amk);
                        }
                    }

                    // Mirror of the pairwise check against saved left items. t1 below is still the
                    // left value and t2 the right one, so the error messages keep the first and
                    // second operands in their true order.
                    if (!item2Type.Equals(cType) && waiting1Untyped != null) {
                        foreach (AtomicValue v1 in waiting1Untyped) {
                            try {
                                if (compare(item2, Token.FEQ, v1, comparer2, false, context,
                                    getRetainedStaticContext())) {
                                    return true;
                                }
                            }
                            catch (XPathException xpe) {
                                BuiltInAtomicType t1 = v1.getPrimitiveType();
                                BuiltInAtomicType t2 = item2.getPrimitiveType();
                                XPathException err;
                                if (t1.Equals(BuiltInAtomicType.UNTYPED_ATOMIC)) {
                                    err = new XPathException(
                                        "Cannot convert untypedAtomic value to type of second operand (" + t2 + ")");
                                    err.setErrorCode("FORG0001");
                                }
                                else if (t2.Equals(BuiltInAtomicType.UNTYPED_ATOMIC)) {
                                    err = new XPathException(
                                        "Cannot convert untypedAtomic value to type of first operand (" + t1 + ")");
                                    err.setErrorCode("FORG0001");
                                }
                                else {
                                    err = new XPathException("Cannot compare " + t1 + " to " + t2);
                                    err.setErrorCode("XPTY0004");
                                }

                                err.setXPathContext(context);
                                err.setLocation(getLocation());
                                throw err;
                            }
                        }
                    }

                    // Saves right items that are untyped or not of cType, so later left items of
                    // another type can still be compared with them.
                    if (!item2Type.Equals(cType) || item2Type.Equals(UType.UNTYPED_ATOMIC)) {
                        // We need to save this value for comparison with values of the original type in the other sequence
                        if (!input1Complete) {
                            if (waiting2Untyped == null) {
                                waiting2Untyped = new List<AtomicValue>(10);
                            }

                            waiting2Untyped.Add(item2);
                        }
                    }

                    // When both inputs are exhausted the loop ends, and reaching the end without a
                    // hit means no pair was equal.
                    item2 = (AtomicValue)iter2.next();
                    if (item2 == null) {
                        input2Complete = true;
                    }
                    else {
                        item2Type = item2.getItemType().getUType();
                        if (UType.NUMERIC.subsumes(item2Type)) {
                            item2Type = UType.NUMERIC;
                        }
                    }
                }
            } while (!input1Complete || !input2Complete);

            // No matches found
            return false;
        }

        protected internal override GeneralComparison getInverseComparison()
        {
            // Swaps the operands and inverts the operator, so `A < B` becomes `B > A`, and keeps
            // the result as this subclass.
            GeneralComparisonEE inv = new GeneralComparisonEE(
                getRhsExpression(), Token.inverse(@operator), getLhsExpression());
            inv.setRetainedStaticContext(getRetainedStaticContext());
            return inv;
        }

        protected internal override string tag()
        {
            return "gcEE";
        }
    }
}
