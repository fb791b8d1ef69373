/*
 * Rewrites compiled XPath and XSLT expression trees into cheaper equivalents and checks the
 * declared streamability of template rules and functions. Most methods are overrides that the base
 * optimizer calls on one node at a time. Each tries its rewrites in a fixed order and returns a
 * replacement, the node itself, or null where the caller reads null as "no change", so the caller
 * must put the result back into the tree. Many rewrites run only when an isOptionSet flag is on or
 * the visitor targets "EE". Key rewrites register synthetic key definitions in a KeyManager under
 * a lock, and the xsl:number rewrite registers a synthetic accumulator.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.parallel;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.compat;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.value;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Hej.type;
using Saxon.Impl.DataModel;
using Saxon.Impl.Helpers;
using StringValue = Saxon.Hej.value.StringValue;
using Count = Saxon.Hej.functions.Count;
using Doc = Saxon.Hej.functions.Doc;
using StringBuilder = Saxon.Ejava.lang.StringBuilder;
using AssertionError = Saxon.Ejava.lang.AssertionError;

namespace Saxon.Eej.ee.optim
{
    /// <summary>
    /// The Optimizer is responsible for optimization of an expression tree.
    /// This is the Enterprise Edition subclass.
    /// </summary>
    public class OptimizerEE : Optimizer
    {
        /// <summary>
        /// Keeps no state of its own; option flags, the configuration and trace all come from the
        /// base Optimizer built from config.
        /// </summary>
        public OptimizerEE(Saxon.Hej.Configuration config) : base(config)
        {
        }

        /// <summary>
        /// Tests the primitive type only, so derived types count too: an xs:token or xs:NCName
        /// operand has primitive type xs:string and gives true, while xs:integer gives false. Used
        /// below to decide whether a codepoint CompareToStringConstant can replace a value
        /// comparison.
        /// </summary>
        private bool isStringLike(ItemType type)
        {
            int prim = type.getPrimitiveType();
            switch (prim)
            {
                case StandardNames.XS_STRING:
                case StandardNames.XS_ANY_URI:
                case StandardNames.XS_UNTYPED_ATOMIC:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tries rewrites in a fixed order and returns the first that applies, or vc itself when
        /// none does. The order is: the base optimizer's rewrite, folding two literals, then (only
        /// under MISCELLANEOUS) count() and string-length() tests, comparisons with the empty
        /// string, constant comparers, boolean tests and generate-id() equality. An earlier branch
        /// returns before later ones are tried, so count($x) eq 3 goes to optimizeCount first even
        /// though 3 is also an Int64Value that the constant-comparer branch would accept.
        /// </summary>
        public override Expression optimizeValueComparison(
                ValueComparison vc,
                ExpressionVisitor visitor,
                ContextItemStaticInfo contextInfo)
        {
            // Operands, operator and comparer are read from vc before the base call; every later
            // branch uses these values, not anything from the base result.
            Expression op0 = vc.getLhsExpression();
            Expression op1 = vc.getRhsExpression();
            int op = vc.getOperator();
            AtomicComparer comp = vc.getAtomicComparer();

            // A non-null result that differs from vc means the base optimizer already rewrote the
            // comparison, so its answer is returned and none of the rewrites below are tried.
            Expression b = base.optimizeValueComparison(vc, visitor, contextInfo);
            if (b != null && b != vc)
            {
                return b;
            }

            // A null here means the operand is not a literal; isZero and the later `is
            // StringValue` and `is Int64Value` tests all treat null as no match.
            Sequence op0lit = null;
            Sequence op1lit = null;
            if (op0 is Literal)
            {
                op0lit = ((Literal) op0).getGroundedValue();
            }
            if (op1 is Literal)
            {
                op1lit = ((Literal) op1).getGroundedValue();
            }

            // When the option bit tested here is set and both sides are literals, the comparison
            // is evaluated now in an early-evaluation context: 3 eq 3 becomes the literal true,
            // and a null item result becomes the empty-sequence literal.
            if (isOptionSet(32768) && op0lit != null && op1lit != null)
            {
                try
                {
                    AtomicValue result = vc.evaluateItem(
                            visitor.getStaticContext().makeEarlyEvaluationContext());
                    return Literal.makeLiteral(result == null ? (GroundedValue) EmptySequence.getInstance() : result, vc);
                }
                catch (NoDynamicContextException e)
                {
                    // Evaluation needed information that only exists at run time, so the
                    // comparison is kept as written.
                    return vc;
                }
            }

            // Every rewrite below needs the MISCELLANEOUS option; with it off, only the base and
            // literal-folding steps have run.
            if (!isOptionSet(OptimizerOptions.MISCELLANEOUS))
            {
                return vc;
            }

            // count(X) op literal: optimizeCount builds an empty(), exists() or subsequence form
            // or a constant. Its result is optimized again because it is a new subtree. A null
            // from optimizeCount falls through to the remaining rewrites.
            if (op0.isCallOn(typeof(Count)) && Literal.isAtomic(op1))
            {
                Expression ex = optimizeCount(vc, visitor, false);
                if (ex != null)
                {
                    return ex.optimize(visitor, contextInfo);
                }
            }
            else if (op1.isCallOn(typeof(Count)) && Literal.isAtomic(op0))
            {
                // Same rewrite with count() on the right; passing true makes optimizeCount read
                // the literal from the left and reverse the operator.
                Expression ex = optimizeCount(vc, visitor, true);
                if (ex != null)
                {
                    return ex.optimize(visitor, contextInfo);
                }
            }

            // string-length() is never negative, so a comparison with zero reduces to a test on
            // the string itself: eq 0 and le 0 become not(arg), ne 0 and gt 0 become boolean(arg),
            // ge 0 is always true and lt 0 always false. With arg = (), string-length gives 0 and
            // not(()) is true, so the empty case agrees.
            if (op0.isCallOn(typeof(Saxon.Hej.functions.StringLength_1)) && isZero(op1lit))
            {
                Expression arg = ((SystemFunctionCall) op0).getArg(0);
                switch (vc.getOperator())
                {
                    case Token.FEQ:
                    case Token.FLE:
                        return SystemFunction.makeCall("not", vc.getRetainedStaticContext(), arg);
                    case Token.FNE:
                    case Token.FGT:
                        return SystemFunction.makeCall("boolean", vc.getRetainedStaticContext(), arg);
                    case Token.FGE:
                        return Literal.makeLiteral(BooleanValue.TRUE, vc);
                    case Token.FLT:
                        return Literal.makeLiteral(BooleanValue.FALSE, vc);
                }
            }
            // Mirror of the previous case with zero on the left, so each operator reads backwards:
            // 0 ge string-length(s) means the length is le 0 and becomes not(s), while 0 lt
            // string-length(s) becomes boolean(s).
            if (op1.isCallOn(typeof(Saxon.Hej.functions.StringLength_1)) && isZero(op0lit))
            {
                Expression arg = ((SystemFunctionCall) op1).getArg(0);
                switch (vc.getOperator())
                {
                    case Token.FEQ:
                    case Token.FGE:
                        return SystemFunction.makeCall("not", vc.getRetainedStaticContext(), arg);
                    case Token.FNE:
                    case Token.FLT:
                        return SystemFunction.makeCall("boolean", vc.getRetainedStaticContext(), arg);
                    case Token.FLE:
                        return Literal.makeLiteral(BooleanValue.TRUE, vc);
                    case Token.FGT:
                        return Literal.makeLiteral(BooleanValue.FALSE, vc);
                }
            }

            // A string-like operand compared with the literal '' under the codepoint comparer,
            // where '' sorts before every other string and equals only itself. s ne '' and s gt ''
            // both mean s is non-empty and become boolean(s). The getResultWhenEmpty guard
            // excludes comparisons that must give true for an empty operand, since boolean(()) is
            // false.
            switch (op0.getItemType().getPrimitiveType())
            {
                case StandardNames.XS_STRING:
                case StandardNames.XS_ANY_URI:
                case StandardNames.XS_UNTYPED_ATOMIC:
                    if (vc.getResultWhenEmpty() != BooleanValue.TRUE
                            && op1 is Literal &&
                            ((Literal) op1).getGroundedValue() is StringValue &&
                            ((StringValue) ((Literal) op1).getGroundedValue()).isEmpty() &&
                            comp is CodepointCollatingComparer)
                    {
                        switch (vc.getOperator())
                        {
                            case Token.FNE:
                            case Token.FGT:
                                return SystemFunction.makeCall("boolean", vc.getRetainedStaticContext(), op0);
                            case Token.FEQ:
                            case Token.FLE:
                                // not(op0) is true for an empty op0, where this comparison is not,
                                // so eq and le become not() only when op0 is statically exactly
                                // one item; otherwise later branches are tried.
                                if (op0.getCardinality() == StaticProperty.ALLOWS_ONE)
                                {
                                    return SystemFunction.makeCall("not", vc.getRetainedStaticContext(), op0);
                                }
                                break;
                        }
                    }
                    break;
            }

            // Mirror for '' on the left, with directions reversed: '' lt s behaves like s gt ''
            // and becomes boolean(s), while '' eq s and '' ge s become not(s) for a singleton s.
            switch (op1.getItemType().getPrimitiveType())
            {
                case StandardNames.XS_STRING:
                case StandardNames.XS_ANY_URI:
                case StandardNames.XS_UNTYPED_ATOMIC:
                    if (vc.getResultWhenEmpty() != BooleanValue.TRUE
                            && op0 is Literal &&
                            ((Literal) op0).getGroundedValue() is StringValue &&
                            ((StringValue) ((Literal) op0).getGroundedValue()).isEmpty() &&
                            comp is CodepointCollatingComparer)
                    {
                        switch (vc.getOperator())
                        {
                            case Token.FNE:
                            case Token.FLT:
                                return SystemFunction.makeCall("boolean", vc.getRetainedStaticContext(), op1);
                            case Token.FEQ:
                            case Token.FGE:
                                if (op1.getCardinality() == StaticProperty.ALLOWS_ONE)
                                {
                                    return SystemFunction.makeCall("not", vc.getRetainedStaticContext(), op1);
                                }
                                break;
                        }
                    }
                    break;
            }

            // A singleton string-like operand compared with a string literal under the codepoint
            // comparer becomes a CompareToStringConstant holding the literal's Unicode string.
            // With the literal on the left, Token.inverse of the operator is passed so the
            // constant can sit on the right: 'm' lt $name is built as $name gt 'm'.
            if (op1lit is StringValue &&
                    op0.getCardinality() == StaticProperty.ALLOWS_ONE &&
                    vc.getResultWhenEmpty() != BooleanValue.TRUE &&
                    comp is CodepointCollatingComparer &&
                    isStringLike(op0.getItemType()))
            {
                return new CompareToStringConstant(op0, vc.getOperator(),
                        (((StringValue) op1lit).getUnicodeStringValue()));
            }
            else if (op0lit is StringValue &&
                    op1.getCardinality() == StaticProperty.ALLOWS_ONE &&
                    vc.getResultWhenEmpty() != BooleanValue.TRUE &&
                    comp is CodepointCollatingComparer && isStringLike(op1.getItemType()))
            {
                return new CompareToStringConstant(op1,
                        Token.inverse(vc.getOperator()),
                        (((StringValue) op0lit).getUnicodeStringValue()));
            }
            else if (op1lit is Int64Value &&
                    op0.getCardinality() == StaticProperty.ALLOWS_ONE &&
                    NumericType.isNumericType(op0.getItemType()))
            {
                return new CompareToIntegerConstant(op0, vc.getOperator(), ((Int64Value) op1lit).longValue());
            }
            else if (op0lit is Int64Value &&
                    op1.getCardinality() == StaticProperty.ALLOWS_ONE &&
                    NumericType.isNumericType(op1.getItemType()))
            {
                return new CompareToIntegerConstant(op1,
                        Token.inverse(vc.getOperator()), ((Int64Value) op0lit).longValue());
            }
            else if (op0.getItemType().getPrimitiveType() == StandardNames.XS_BOOLEAN
                    && op1.getItemType().getPrimitiveType() == StandardNames.XS_BOOLEAN)
            {
                // Rewrite ($b eq true()) as $b, and ($b eq false) as not($b)
                if (op == Token.FEQ || op == Token.FNE)
                {
                    if (op0.getCardinality() == StaticProperty.ALLOWS_ONE &&
                            op1.getCardinality() == StaticProperty.ALLOWS_ONE)
                    {
                        // At least one side must be a literal; when both are, op0 is taken as the
                        // literal. The test compares (operator is eq) with the literal's value: $b
                        // eq true() and $b ne false() agree and return $b itself, while $b eq
                        // false() and $b ne true() disagree and become not($b), which is then
                        // optimized. Without a literal, vc is kept.
                        if (op0 is Literal || op1 is Literal)
                        {
                            Literal lit = (Literal) (op0 is Literal ? op0 : op1);
                            Expression val = op0 is Literal ? op1 : op0;
                            if (!((op == Token.FEQ) == ((BooleanValue) lit.getGroundedValue()).getBooleanValue()))
                            {
                                Expression me = SystemFunction.makeCall(
                                        "not", vc.getRetainedStaticContext(), val);
                                ExpressionTool.copyLocationInfo(vc, me);
                                return me.optimize(visitor, contextInfo);
                            }
                            else
                            {
                                return val;
                            }
                        }
                    }
                }
            }
            else if (op0.isCallOn(typeof(Saxon.Hej.functions.GenerateId_1)) &&
                    op1.isCallOn(typeof(Saxon.Hej.functions.GenerateId_1)))
            {
                // gid=gid -> $n is $n for singleton operands
                SystemFunctionCall gid0 = (SystemFunctionCall) op0;
                SystemFunctionCall gid1 = (SystemFunctionCall) op1;
                // Both generate-id() arguments must be at most one node and the operator eq. The
                // comparison then becomes an `is` identity test on the two argument expressions,
                // flagged with setGenerateIdEmulation, and it is type-checked and optimized before
                // return.
                if (!Cardinality.allowsMany(gid0.getArg(0).getCardinality()) &&
                        !Cardinality.allowsMany(gid1.getArg(0).getCardinality()) &&
                        op == Token.FEQ)
                {
                    IdentityComparison is_ = new IdentityComparison(
                            gid0.getArg(0), Token.IS, gid1.getArg(0));
                    is_.setGenerateIdEmulation(true);
                    ExpressionTool.copyLocationInfo(vc, is_);
                    return is_.typeCheck(visitor, contextInfo).optimize(visitor, contextInfo);
                }
            }

            // No rewrite matched.
            return vc;
        }

        /// <summary>
        /// True only for a numeric value equal to zero, including 0.0 and 0e0. Null, strings and
        /// other non-numeric values give false, so callers may pass a literal lookup that came back
        /// null.
        /// </summary>
        private static bool isZero(Sequence v)
        {
            return v is NumericValue && ((NumericValue) v).compareTo(0) == 0;
        }

        /// <summary>
        /// Rewrites count(X) op literal so that X need not be counted in full. The caller
        /// guarantees the count side is a SystemFunctionCall and the other side an atomic Literal;
        /// inverted says the count is on the right. Returns a replacement, a boolean literal when
        /// the answer follows from the constant alone, or null when no rewrite applies, and the
        /// caller then keeps vc.
        /// </summary>
        private Expression optimizeCount(ValueComparison vc, ExpressionVisitor visitor, bool inverted)
        {
            Expression countArg =
                    ((SystemFunctionCall) (inverted ? vc.getRhsExpression() : vc.getLhsExpression()))
                            .getArg(0);

            // Counting does not depend on order, so the argument is allowed to take a form that
            // ignores the order of its items.
            countArg = countArg.unordered(true, false);

            AtomicValue lit = (AtomicValue)
                    ((Literal) (inverted ? vc.getLhsExpression() : vc.getRhsExpression())).getGroundedValue();
            // With count() on the right the operator is reversed, so the remaining code can always
            // read the test as count(X) op lit: 2 lt count($x) is handled as count($x) gt 2.
            int op = inverted ? Token.inverse(vc.getOperator()) : vc.getOperator();

            // Against zero: eq and le mean no items, so empty(X); gt and ne mean at least one
            // item, so exists(X); ge 0 is always true and lt 0 always false.
            if (isZero(lit))
            {
                if (op == Token.FEQ || op == Token.FLE)
                {
                    Expression exists = SystemFunction.makeCall("empty", vc.getRetainedStaticContext(), countArg);
                    trace("Rewrite count()=0 as:", exists);
                    return exists;
                }
                else if (op == Token.FGT || op == Token.FNE)
                {
                    Expression exists =
                            SystemFunction.makeCall("exists", vc.getRetainedStaticContext(), countArg);
                    trace("Rewrite count()>0 as:", exists);
                    return exists;
                }
                else if (op == Token.FGE)
                {
                    return Literal.makeLiteral(BooleanValue.TRUE, vc);
                }
                else
                {
                    return Literal.makeLiteral(BooleanValue.FALSE, vc);
                }
            }

            // A non-numeric literal, such as a string, skips this block and leaves through the
            // final return null.
            if (lit is NumericValue)
            {
                long number;
                if (lit is IntegerValue)
                {
                    number = ((IntegerValue) lit).longValue();
                }
                else if (lit.isNaN())
                {
                    // Every comparison with NaN is false except ne, which is true, so the whole
                    // test folds to a constant.
                    return Literal.makeLiteral(BooleanValue.get(op == Token.FNE), vc);
                }
                else if (((NumericValue) lit).isWholeNumber())
                {
                    // A whole-number double or decimal such as 3.0 is used as the integer 3.
                    number = ((NumericValue) lit).longValue();
                }
                else
                {
                    // count(node) op 1.23 => count(node) op 1 or count(node) op 2
                    if (op == Token.FEQ)
                    {
                        // No count can equal a fractional number, so eq folds to false and ne to
                        // true.
                        return Literal.makeLiteral(BooleanValue.FALSE, vc);
                    }
                    else if (op == Token.FNE)
                    {
                        return Literal.makeLiteral(BooleanValue.TRUE, vc);
                    }
                    else if (op == Token.FGT || op == Token.FGE)
                    {
                        // For gt and ge the bound is rounded up and the operator becomes ge: count
                        // gt 2.3 and count ge 2.3 both become count ge 3. For lt and le it is
                        // rounded down with le: count lt 2.3 becomes count le 2.
                        number = ((NumericValue) lit).ceiling().longValue();
                        op = Token.FGE;
                    }
                    else
                    {
                        number = ((NumericValue) lit).floor().longValue();
                        op = Token.FLE;
                    }
                }

                // Counts are never negative: against a negative number eq, lt and le are always
                // false and ne, gt and ge always true, so count($x) gt -1 becomes true.
                if (number < 0)
                {
                    if (op == Token.FEQ || op == Token.FLT || op == Token.FLE)
                    {
                        return Literal.makeLiteral(BooleanValue.FALSE, vc);
                    }
                    else
                    {
                        return Literal.makeLiteral(BooleanValue.TRUE, vc);
                    }
                }
                else if (number > int.MaxValue)
                {
                    // overflows
                    if (op == Token.FEQ || op == Token.FGT || op == Token.FGE)
                    {
                        // A number above int.MaxValue is treated as larger than any count, so eq,
                        // gt and ge fold to false and ne, lt and le to true.
                        return Literal.makeLiteral(BooleanValue.FALSE, vc);
                    }
                    else
                    {
                        return Literal.makeLiteral(BooleanValue.TRUE, vc);
                    }
                }
                else
                {
                    // From here number lies between 1 and int.MaxValue, since zero was handled
                    // above. An argument that is already a TailExpression or a two-argument
                    // subsequence() call is left alone and null returned.
                    if (countArg is TailExpression || countArg.isCallOn(typeof(Subsequence_2)))
                    {
                        // Don't try this optimization if the subsequence has already been rewritten to a TailExpression
                        return null;
                    }
                    // eq, ne, lt and le need at most number+1 items to decide: for count($x) le 3
                    // the argument becomes subsequence($x, 1, 4), and the count of that is
                    // compared with 3 by a CompareToIntegerConstant, so at most four items of $x
                    // are read.
                    switch (op)
                    {
                        case Token.FEQ:
                        case Token.FNE:
                        case Token.FLT:
                        case Token.FLE:
                            {
                                // Rewrite count(filter) op N as count(subsequence(filter, 1, N+1)) op N
                                Expression tail = SystemFunction.makeCall(
                                        "subsequence", vc.getRetainedStaticContext(), countArg,
                                        Literal.makeLiteral(Int64Value.PLUS_ONE, vc),
                                        Literal.makeLiteral(
                                                Int64Value.makeIntegerValue(number + 1), vc));
                                // The new count() is compared with the same operator and number;
                                // location information is copied from vc so errors still point at
                                // the comparison in the source.
                                CompareToIntegerConstant r = new CompareToIntegerConstant(
                                        SystemFunction.makeCall("count", vc.getRetainedStaticContext(), tail),
                                        op,
                                        number);
                                trace("Rewrite count()~N as:", r);
                                ExpressionTool.copyLocationInfo(vc, r);
                                return r;
                            }
                        case Token.FGE:
                        case Token.FGT:
                            {
                                // ge and gt only need to know whether enough items exist. The
                                // TailExpression starts at position number for ge or number+1 for
                                // gt, and exists() on it is true when X has that many items:
                                // count($x) ge 3 looks for item 3, count($x) gt 3 for item 4.
                                TailExpression tail;
                                if (op == Token.FGE)
                                {
                                    tail = new TailExpression(countArg, (int) number);
                                }
                                else
                                {
                                    tail = new TailExpression(countArg, (int) (number + 1));
                                }
                                ExpressionTool.copyLocationInfo(vc, tail);
                                Expression exists = SystemFunction.makeCall("exists", vc.getRetainedStaticContext(), tail);
                                ExpressionTool.copyLocationInfo(vc, exists);
                                trace("Rewrite count()>=N as:", exists);
                                return exists;
                            }
                    }
                }
            }
            // Reached for non-numeric literals; the caller then carries on with its other
            // rewrites.
            return null;
        }

        /// <summary>
        /// Rewrite a general comparison as an EE-style comparison when the operands are sequences.
        /// </summary>
        ///     <param name="visitor">the ExpressionVisitor, providing context information</param>
        ///     <param name="gc">the GeneralComparison (=, !=, <, etc) to be optimized</param>
        ///     <param name="backwardsCompatible">true if backwards compatibility mode applies</param>
        ///     <param name="contextItemType">the type of the context item</param>
        /// <returns>the optimized expression</returns>
        public override Expression optimizeGeneralComparison(
                ExpressionVisitor visitor,
                GeneralComparison gc, bool backwardsCompatible, ContextItemStaticInfo contextItemType)
        {

            // Rewrites only an EE-targeted `=` comparison in which at least one side may hold
            // several items; anything else, including a comparison already of the EE class, comes
            // back unchanged. With no collation or the codepoint collation, a literal of more than
            // eight items is first tried as a map lookup; otherwise, or when that gives null, the
            // comparison is rebuilt as a GeneralComparisonEE.
            if (gc is GeneralComparisonEE)
            {
                // already done
                return gc;
            }
            if (!"EE".Equals(visitor.getTargetEdition()))
            {
                return gc;
            }

            int op = gc.getOperator();
            if (op != Token.EQUALS)
            {
                return gc;
            }
            
            Expression lhs = gc.getLhsExpression();
            Expression rhs = gc.getRhsExpression();
            // expectsMany tells whether an operand can supply more than one item; if neither can,
            // the plain comparison is kept.
            bool mlhs = Cardinality.expectsMany(lhs);
            bool mrhs = Cardinality.expectsMany(rhs);

            if (!(mlhs || mrhs))
            {
                return gc;
            }

            // it's worth sorting both sides if either can be multiple and the comparison is not in backwards compatible mode.

            if (gc.getAtomicComparer().getCollator() == null ||
                    gc.getAtomicComparer().getCollator() == CodepointCollator.getInstance())
            {

                // The threshold is strictly more than eight items: a nine-item literal list is
                // turned into a map lookup, an eight-item one is not. Only one side is tried, the
                // right side first.
                if (rhs is Literal && ((Literal) rhs).getGroundedValue().getLength() > 8)
                {
                    Expression contains = makeMapTest(visitor, lhs, (Literal) rhs, contextItemType);
                    if (contains != null)
                    {
                        return contains;
                    }
                }
                else if (lhs is Literal && ((Literal) lhs).getGroundedValue().getLength() > 8)
                {
                    Expression contains = makeMapTest(visitor, rhs, (Literal) lhs, contextItemType);
                    if (contains != null)
                    {
                        return contains;
                    }
                }
            }

            // The replacement keeps the operands, static context, atomic comparer, comparison
            // cardinality and runtime-check flag, so only the evaluation class changes.
            GeneralComparisonEE result = new GeneralComparisonEE(
                    lhs, gc.getOperator(), rhs);
            result.setRetainedStaticContext(gc.getRetainedStaticContext());
            result.setAtomicComparer(gc.getAtomicComparer());
            result.setComparisonCardinality(gc.getComparisonCardinality());
            result.setNeedsRuntimeCheck(gc.needsRuntimeCheck());


            return result;
        }

        /// <summary>
        /// Optimize a general comparison "=" where one operand is a literal sequence by creating a map.
        /// For example, if(tokenized-date/@month = ('nov','december')) can be changed to
        /// if(map:contains({'nov':true(),'dec':true())})(tokenized-date/@month)).
        /// </summary>
        /// <param name="visitor">the expression visitor</param>
        /// <param name="exp">the operand of the general comparison that is not a literal</param>
        /// <param name="literal">the operand that is a literal</param>
        /// <param name="contextInfo">information about the context item type</param>
        /// <returns>The rewritten expression</returns>

        private Expression makeMapTest(ExpressionVisitor visitor, Expression exp, Literal literal,
                                       ContextItemStaticInfo contextInfo)
        {
            // Builds a constant map whose keys are the literal's items, each mapped to true, and
            // replaces `exp = literal` by a membership test on it. Returns null, so the caller
            // keeps the general comparison, when the literal holds a non-atomic item, NaN, an
            // untyped atomic value or a date/time value without timezone, or when type checking or
            // optimizing the new call raises an XPathException.
            try
            {
                bool allStrings = true;
                // A first pass decides whether every item is a string; a single non-string item
                // sends the whole literal to the atomic-keyed map.
                foreach (Item item in literal.getGroundedValue().asIterable())
                {
                    if (!(item is StringValue))
                    {
                        allStrings = false;
                        break;
                    }
                }
                MapItem map;
                if (allStrings)
                {
                    // An all-string literal uses a DictionaryMap keyed by each item's string
                    // value.
                    DictionaryMap dmap = new DictionaryMap();
                    foreach (Item item in literal.getGroundedValue().asIterable())
                    {
                        dmap.initialPut(item.getStringValue(), BooleanValue.TRUE);
                    }
                    map = dmap;
                }
                else
                {
                    ImmMap imap = new ImmMap();
                    foreach (Item item in literal.getGroundedValue().asIterable())
                    {
                        if (item is AtomicValue)
                        {
                            // Equality under = for these values depends on the implicit timezone
                            // or on the type of the other operand, or for NaN never holds, so a
                            // key lookup could not give the same answer; any one of them abandons
                            // the rewrite.
                            if (item is CalendarValue && !((CalendarValue) item).hasTimezone())
                            {
                                return null;
                            }
                            else if (((AtomicValue) item).isNaN())
                            {
                                return null;
                            }
                            else if (((AtomicValue) item).isUntypedAtomic())
                            {
                                return null;
                            }
                            else
                            {
                                imap.initialPut((AtomicValue) item, BooleanValue.TRUE);
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    map = imap;
                }
                // map:contains is used when the keys are all strings or exp's type is disjoint
                // from xs:untypedAtomic; the other branch is taken when exp may deliver untyped
                // items.
                TypeHierarchy th = visitor.getConfiguration().getTypeHierarchy();
                SystemFunction function;
                if (allStrings || th.relationship(exp.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) ==
                    Affinity.DISJOINT)
                {
                    function = MapFunctionSet.getInstance().makeFunction("contains", 2);
                }
                else
                {
                    // Saxon-specific function that also matches untyped values
                    function = VendorFunctionSetHE.getInstance().makeFunction("map-untyped-contains", 2);
                }
                Expression function_call;
                // A singleton operand is looked up directly. For a sequence the test becomes
                // exists(exp[contains(map, .)]), true when any item of exp is a key, which keeps
                // the existential meaning of =: ('a', 'x') compared with nine strings including
                // 'a' gives true.
                if (exp.getCardinality() == StaticProperty.ALLOWS_ONE)
                {
                    function_call = function.makeFunctionCall(
                            Literal.makeLiteral(map, exp),
                            exp);
                }
                else
                {
                    Expression call = function.makeFunctionCall(
                            Literal.makeLiteral(map, exp),
                            new ContextItemExpression());
                    FilterExpression filter = new FilterExpression(exp,
                                                                   call);
                    function_call = SystemFunction.makeCall("exists", exp.getRetainedStaticContext(), filter);
                }
                // The new call takes exp's static context and is type-checked and optimized before
                // return; an XPathException from either step makes the method return null.
                function_call.setRetainedStaticContext(exp.getRetainedStaticContext());
                function_call = function_call.typeCheck(visitor, contextInfo);
                function_call = function_call.optimize(visitor, contextInfo);
                return function_call;
            }
            catch (XPathException err)
            {
                return null;
            }
        }

        /// <summary>
        /// Rewrite an invocation of the saxon:stream() function, or more
        /// precisely, expressions that evaluate a path starting with a call on doc() or document(),
        /// in streaming mode, as an instruction
        /// </summary>
        ///     <param name="visitor">the expression visitor</param>
        /// <param name="cisi">the static type of the context item for the expression</param>
        /// <param name="select">the select expression, that is the argument to the function.</param>
        /// <returns>null if no optimization was possible</returns>

        public override Expression optimizeSaxonStreamFunction(
                ExpressionVisitor visitor,
                ContextItemStaticInfo cisi,
                Expression select)
        {
            // Turns saxon:stream(doc(U)/rest) into a streaming instruction. The base optimizer is
            // tried first; otherwise multithreading must be allowed, the argument must be a path
            // expression, and its first step must be a call on doc#1 or document#1. Each failed
            // condition issues a warning through streamingNotPossible and returns null, leaving
            // the call unoptimized.
            Expression stream = base.optimizeSaxonStreamFunction(visitor, cisi, select);
            if (stream != null)
            {
                return stream;
            }

            if (!(config.getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING)))
            {
                streamingNotPossible("Cannot use saxon:stream(): multithreading is not enabled", select, visitor);
                return null;
            }
            if (!(select is SlashExpression))
            {
                // A DocumentSorter here means the path was not known to be in document order,
                // which gets its own warning text.
                if (select is DocumentSorter)
                {
                    streamingNotPossible(
                            "Cannot use saxon:stream(): expression is not provably in document order", select,
                            visitor);
                }
                else
                {
                    streamingNotPossible("Cannot use saxon:stream(): not a path expression", select, visitor);
                }
                return null;
            }
            SlashExpression path = (SlashExpression) select;
            Expression head = path.getFirstStep();
            if (!(head.isCallOn(typeof(Doc)) || head.isCallOn(typeof(DocumentFn))) || ((SystemFunctionCall) head).getArity() != 1)
            {
                streamingNotPossible(
                        "Cannot use saxon:stream(): path must start with call on doc#1 or document#1", select, visitor);
                return null;
            }
            SystemFunctionCall doc = (SystemFunctionCall) head;
            Expression tail = path.getRemainingSteps();
            // The remaining steps are wrapped in snapshot(), so the instruction returns snapshot
            // copies of the selected nodes instead of nodes of the stream.
            Expression current = SystemFunction.makeCall("snapshot", select.getRetainedStaticContext(), tail);
            ISet<Accumulator> accumulatorsToApply = new HashSet<Accumulator>();
            // Parse options are copied from the configuration and then changed: schema validation
            // is stripped, no top-level type is required, and an empty set of accumulators
            // applies.
            ParseOptions options = new ParseOptions(config.getParseOptions());
            options.setSchemaValidationMode(Validation.STRIP);
            options.setTopLevelType(null);
            options.setApplicableAccumulators(accumulatorsToApply);
            StreamInstr streamer = new StreamInstr(new ContextItemExpression(), current, options);
            trace("Using streaming for saxon:stream", streamer);
            // The streaming instruction reads the context item as its source, and ForEach supplies
            // it: each item of the doc() argument becomes the context for one streamed read. The
            // result is optimized before return.
            return new ForEach(doc.getArg(0), streamer).optimize(visitor, cisi);
        }

        /// <summary>
        /// Records the reason in the optimizer trace and as a compile-time warning at the select
        /// expression's location; each caller returns null right after.
        /// </summary>
        private void streamingNotPossible(string reason, Expression select, ExpressionVisitor visitor)
        {
            trace(reason, select);
            visitor.issueWarning(reason, select.getLocation());
        }

        /// <summary>
        /// Allow the code generator to indicate whether "copy" operations are required on this operand,
        /// by wrapping the child expression in a CopyOf instruction if so.
        /// </summary>
        /// <param name="parent">The expression that has this operand as child</param>
        /// <param name="childOp">The operand representing the relationship to the child expression</param>
        public override void makeCopyOperationsExplicit(Expression parent, Operand childOp)
        {
            // Wraps in CopyOf each operand whose value must be copied rather than passed by
            // reference, walking down through operands with TRANSMISSION usage. The context item
            // is always copied, as are non-atomic, non-function expressions with the
            // SUBTREE_NODESET property; OnEmptyExpr and OnNonEmptyExpr are never copied. A copied
            // child is not descended into, and SimpleStepExpression and Fork children end the
            // walk.
            Expression child = childOp.getChildExpression();
            // Atomic and function items carry no node identity, so such children are never marked
            // for copying by the subtree rule.
            bool atomicType = child.getItemType() is AtomicType ||
                              child.getItemType() is FunctionItemType;
            bool copy = false;
            if (child is ContextItemExpression)
            {
                // Even when the ContextItemExpression itself is streamable, it can't be
                // computed by reference: generally this means it's underneath an xsl:apply-templates
                // and the called template rule is going to consume it.
                copy = true;
            }
            else if (!atomicType && child.hasSpecialProperty(StaticProperty.SUBTREE_NODESET))
            {
                copy = true;
            }
            if (child is OnEmptyExpr || child is OnNonEmptyExpr)
            {
                // don't attempt any copying of the "empty" or "non-empty" branch of an OnEmptyExpr or
                // (especially) OnNonEmptyExpr
                copy = false;
            }

            if (copy)
            {
                // The CopyOf takes the child's place inside childOp, so the parent now receives a
                // copy of the child's result.
                CopyOf copyInstr = new CopyOf(child, true, Validation.PRESERVE, null, false);
                childOp.setChildExpression(copyInstr);
            }
            else if (child is SimpleStepExpression)
            {
                return;
            }
            else if (child is Fork)
            {
                // we don't need to analyze inside a Fork
                return;
            }
            else
            {
                // Only TRANSMISSION operands are followed, so operands used in other roles are
                // never wrapped by this walk.
                foreach (Operand o in child.operands())
                {
                    if (o.getOperandRole().getUsage() == OperandUsage.TRANSMISSION)
                    {
                        makeCopyOperationsExplicit(child, o);
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to template rules declared streamable. When streaming is disabled in the
        /// configuration, that is the sole reason; otherwise the compiled rule, which must be a
        /// TemplateRuleEE, fills reasons itself. A failure becomes one message listing every
        /// reason: with STREAMING_FALLBACK on it is issued as a warning and the rule is marked not
        /// streamable, otherwise an XTSE3430 error located at the source template is thrown.
        /// </summary>
        public override void checkStreamability(XSLTemplate sourceTemplate, TemplateRule compiledTemplate)
        {
            if (compiledTemplate.isDeclaredStreamable())
            {
                List<String> reasons = new List<String>();
                bool ok;
                if (!getConfiguration().isStreamabilityEnabled())
                {
                    reasons.Add("Streaming is disabled for this Saxon Configuration");
                    ok = false;
                }
                else
                {
                    ok = ((TemplateRuleEE) compiledTemplate).isActuallyStreamable(reasons);
                }
                if (!ok)
                {
                    // Template rule is declared streamable but doesn't satisfy the rules
                    bool fallback = getConfiguration().getBooleanProperty(Feature<bool>.STREAMING_FALLBACK);
                    StringBuilder message = new StringBuilder("Template rule is declared streamable but it does not " +
                                                               "satisfy the streamability rules. ");
                    foreach (String reason in reasons)
                    {
                        message.append("\n  * ").append(reason);
                    }
                    
                    // The error is created before the fallback sentence is appended, so only the
                    // warning text says it is falling back.
                    XPathException err = new XPathException(message.ToString());
                    err.setErrorCode("XTSE3430");
                    err.setLocator(sourceTemplate);

                    if (fallback)
                    {
                        message.append("\n  * Falling back to non-streaming implementation");
                        sourceTemplate.getStaticContext().issueWarning(message.ToString(), sourceTemplate);
                        compiledTemplate.setDeclaredStreamable(false);
                    }
                    else
                    {
                        throw err;
                    }
                }
            }
        }

        public override Expression optimizeForExpressionForStreaming(ForExpression expr)
        {
            // Returns the mapping-expression form when Streamability can build one, else the
            // for-expression unchanged.
            Expression mapping = Streamability.rewriteForExpressionAsMappingExpression(expr);
            if (mapping != null)
            {
                return mapping;
            }

            return expr;
        }

        public override Expression optimizeQuantifiedExpressionForStreaming(QuantifiedExpression expr){
            // Unlike the for-expression hook, this returns null rather than the input when no
            // filter form can be built.
            Expression filter = Streamability.rewriteQuantifiedExpressionAsFilterExpression(expr);
            if (filter != null){
                return filter;
            }

            return null;
        }

        /// <summary>
        /// Rewrite a path expression whose tail is a union as a union of path expressions. That is,
        /// rewrite A/(B|C) as (A/B)|(A/C).
        /// </summary>
        /// <param name="path">the path expression to be rewritten</param>
        /// <returns>the rewritten expression</returns>

        private static Expression promoteUnion(SlashExpression path)
        {

            // Rewrites A/(B|C) as (A/B)|(A/C). The tail is processed recursively first, so unions
            // deeper in the path are distributed too; with fewer than two union operands the path
            // is returned as it is. For A/(B|C|D) the result is ((A/B)|(A/C))|(A/D); the head is
            // copied for every branch after the first, so no subtree is shared between branches.
            Expression head = path.getFirstStep();
            Expression tail = path.getRemainingSteps();
            if (tail is SlashExpression)
            {
                tail = promoteUnion((SlashExpression) tail);
            }
            // find the operands of the tail if it is a union expression
            IList<Expression> tails = new List<Expression>(3);
            gatherUnionOperands(tail, tails);

            if (tails.Count < 2)
            {
                return path;
            }

            Expression result = ExpressionTool.makePathExpression(head, tails[0]);
            for (int i = 1; i < tails.Count; i++)
            {
                result = new VennExpression(result, Token.UNION,
                        ExpressionTool.makePathExpression(head.copy(new RebindingMap()), tails[i]));
            }

            return result;
        }

        /// <summary>
        /// Gather the operands of a union expression into a list
        /// </summary>
        /// <param name="exp">the union expression (if it is in fact a union expression)</param>
        /// <param name="list">the list to which the operands should be appended</param>

        private static void gatherUnionOperands(Expression exp, IList<Expression> list)
        {
            // Flattens nested union expressions left to right; anything else, including intersect
            // or except, is added as a single operand, so (B|C)|D yields [B, C, D].
            if (exp is VennExpression && ((VennExpression) exp).getOperator() == Token.UNION)
            {
                VennExpression v = (VennExpression) exp;
                gatherUnionOperands(v.getLhsExpression(), list);
                gatherUnionOperands(v.getRhsExpression(), list);
            }
            else
            {
                list.Add(exp);
            }
        }

        /// <summary>
        /// Try to convert a SlashExpression to a call on the key() function.
        /// </summary>
        ///     <param name="pathExp">the path expression to convert</param>
        ///     <param name="visitor">the expression visitor</param>
        /// <returns>null if no conversion is possible, otherwise an expression
        /// that delivers the same nodes in the same order as the original SlashExpression.</returns>

        public override Expression convertPathExpressionToKey(
                SlashExpression pathExp, ExpressionVisitor visitor)
        {
            // Works on a copy of the path, so the tree passed in is never altered, and needs the
            // CREATE_KEYS option. The path must be made absolute; its tail is then brought into
            // filter form, either directly, by splitting an and-predicate into separate filters,
            // or through convertToFilterExpression, and handed to convertFilterExpressionToKey
            // with the path's first step as the document to search.
            if (!isOptionSet(OptimizerOptions.CREATE_KEYS))
            {
                return null;
            }
            TypeHierarchy th = getConfiguration().getTypeHierarchy();
            Expression a = pathExp.copy(new RebindingMap());
            if (!(a is SlashExpression))
            {
                return null;
            }
            SlashExpression path = (SlashExpression) a;
            // Transform A/group[@cat="f"] to filter(A,@cat='f')
            SlashExpression se = path.tryToMakeAbsolute();
            // A null from tryToMakeAbsolute ends the attempt with null.
            if (se != null)
            {
                Expression tail = se.getRemainingSteps();
                FilterExpression exp = null;
                if (tail is FilterExpression)
                {
                    exp = (FilterExpression) tail;
                    if (exp.getFilter() is BooleanExpression)
                    {
                        // e.g. group[@cat='f' and pi] to group[@cat='f'][pi]
                        exp = expandComplexFilter(exp.getSelectExpression(), exp.getFilter());
                    }
                }
                else if (tail is SlashExpression)
                {
                    exp = convertToFilterExpression((SlashExpression) tail, th);
                }
                if (exp != null)
                {
                    return convertFilterExpressionToKey(exp, visitor, se.getFirstStep());
                }
            }
            return null;
        }

        /// <summary>
        /// Only for EE targets and only when the filtered input may hold several items. A key()
        /// rewrite is tried first; failing that, under INDEX_VARIABLES, a filter over a local
        /// variable referenced repeatedly inside a loop, or over a global variable that is not a
        /// parameter, becomes an IndexedFilterExpression and the variable is marked for indexing.
        /// The predicate is cast to ComparisonExpression, so callers must pass only comparison
        /// predicates. Otherwise f is returned.
        /// </summary>
        public override Expression tryIndexedFilter(
                FilterExpression f, ExpressionVisitor visitor, bool indexFirstOperand, bool contextIsDoc)
        {
            if ("EE".Equals(visitor.getTargetEdition()))
            {
                if (!Cardinality.allowsMany(f.getLhsExpression().getCardinality()))
                {
                    // E.g. employees[@empid eq ('E7', 'E14', 'E21')]
                    // This isn't a useful optimization because the value of the predicate is
                    // going to get extracted and sorted at runtime anyway.
                    return f;
                }
                Expression e2 = tryToConvertFilterExpressionToKey(f, visitor, contextIsDoc);
                if (e2 != null)
                {
                    return e2;
                }
                f.restoreParentPointers();
                if (f.getSelectExpression() is VariableReference && isOptionSet(OptimizerOptions.INDEX_VARIABLES))
                {
                    VariableReference vr = (VariableReference) f.getSelectExpression();
                    Binding v = vr.getBinding();
                    if (v is LocalBinding && ExpressionTool.isLoopingReference(vr, v))
                    {
                        // handle local variables that are referenced repeatedly within a loop
                        ((LocalBinding) v).setIndexedVariable();
                        // The new expression carries the comparison and, through
                        // indexFirstOperand, which operand is the indexed one.
                        Expression fi = new IndexedFilterExpression(vr, (ComparisonExpression) f.getFilter(), indexFirstOperand);
                        trace("Created indexed filter expression: ", fi);
                        return fi;
                    }
                    else if (v is GlobalVariable && !(v is GlobalParam))
                    {
                        ((GlobalVariable) v).setIndexedVariable();
                        return new IndexedFilterExpression(
                                (VariableReference) f.getSelectExpression(), (ComparisonExpression) f.getFilter(), indexFirstOperand);
                    }
                }
            }
            else
            {
                return f;
            }
            return f;
        }

        /// <summary>
        /// Reorder predicates in a list of filter expressions (and or predicate expressions) moving
        /// cheap predicates, and predicates that don't depend on the focus, to the front of the bracket
        /// expression.
        /// </summary>
        ///     <param name="f">the filter expression as it appears in the tree</param>
        ///     <param name="visitor">the expression visitor</param>
        ///     <param name="cisi">the static context item type</param>
        /// <returns>the optimized expression</returns>

        public override FilterExpression reorderPredicates(
                FilterExpression f, ExpressionVisitor visitor, ContextItemStaticInfo cisi)
        {
            // Collects predicate terms from f and the chain of filters under it, splitting
            // and-conditions into separate terms, and stops at the first positional filter, which
            // stays as the base with everything below it. The terms are sorted and re-applied as
            // nested filters, first term innermost. If f's base is not a filter, f is returned
            // unchanged.
            Expression bf = f.getBase();
            if (!(bf is FilterExpression))
            {
                return f;
            }
            List<Expression> filters = new List<Expression>();
            addTerms(f.getFilter(), filters);
            while (true)
            {
                if (!(bf is FilterExpression) || ((FilterExpression) bf).isFilterIsPositional())
                {
                    break;
                }
                addTerms(((FilterExpression) bf).getFilter(), filters);
                bf = ((FilterExpression) bf).getBase();
            }

            ListUtils.Sort(filters, new Comparison<Expression>((Expression f0, Expression f1) => {
                if (f0 == f1)
                {
                    return 0;
                }

                // Terms with no dependency other than the focus sort first, so @type = 'x' comes
                // before a term that reads a variable. Next come indexable terms, then cheaper
                // terms by getCost.
                bool context0 = (f0.getDependencies() & ~StaticProperty.DEPENDS_ON_FOCUS) == 0;
                bool context1 = (f1.getDependencies() & ~StaticProperty.DEPENDS_ON_FOCUS) == 0;
                if (context0 != context1)
                {
                    return context0 ? -1 : +1;
                }

                bool inx0 = (isIndexableFilter(f0) != 0);
                bool inx1 = (isIndexableFilter(f1) != 0);
                if (inx0 != inx1)
                {
                    if (inx0)
                    {
                        return -1;
                    }
                    else
                    {
                        return +1;
                    }
                }

                return f0.getCost() < f1.getCost() ? -1 : +1;
            }));
            
            foreach (Expression filter in filters)
            {
                // Each term wraps the previous result, so the first term after sorting is applied
                // first, directly to the base.
                bf = new FilterExpression(bf, filter);
            }
            return (FilterExpression) bf;
        }

        /// <summary>
        /// Inserts each term at the front, right operand before left, so the terms of a and b land
        /// in the order a, b ahead of anything already listed. Called for the outer predicate first
        /// and then for each inner one, this puts inner terms before outer ones: X[c][a and b]
        /// gives [c, a, b].
        /// </summary>
        private static void addTerms(Expression predicate, IList<Expression> filters)
        {
            if (predicate is AndExpression)
            {
                addTerms(((AndExpression) predicate).getRhsExpression(), filters);
                addTerms(((AndExpression) predicate).getLhsExpression(), filters);
            }
            else
            {
                filters.Insert(0, predicate);
            }
        }

        /// <summary>
        /// Try to convert a filter expression to a call on the key() function.
        /// </summary>
        ///     <param name="f">the filter expression to convert</param>
        ///     <param name="visitor">the expression visitor</param>
        ///     <param name="contextIsDoc">true if the required context document is the
        /// context document of the transformation itself</param>
        /// <returns>the expression in the form of a key() call, or null if conversion
        /// is not possible</returns>

        private Expression tryToConvertFilterExpressionToKey(
                FilterExpression f,
                ExpressionVisitor visitor, bool contextIsDoc)
        {
            // Normalizes the filtered input before deciding: a DocumentSorter is unwrapped, a
            // let-bound variable is replaced by a copy of its bound expression (any other kind of
            // variable ends with null), and a bare axis step gets a root prefix when the caller
            // knows the context is the document. A path then goes to convertFilterExpressionToKey
            // once its first step is known to be a document node; a nested filter is handled
            // separately; anything else gives null.
            Expression p = f.getSelectExpression();
            while (true)
            {
                if (p is SlashExpression)
                {
                    break;
                }
                if (p is AxisExpression)
                {
                    if (!contextIsDoc)
                    {
                        break;
                    }
                    // make the path expression absolute before attempting conversion to a key lookup,
                    // since we know that the relative path will be applied to a document node
                    p = new SlashExpression(new RootExpression(), p);
                    ExpressionTool.copyLocationInfo(f, p);
                    break;
                }
                if (p is VariableReference)
                {
                    Binding b = ((VariableReference) p).getBinding();
                    if (b is LetExpression)
                    {
                        p = ((LetExpression) b).getSequence().copy(new RebindingMap());
                        continue;
                    }
                    else
                    {
                        return null;
                    }
                }
                if (p is DocumentSorter)
                {
                    p = ((DocumentSorter) p).getBaseExpression();
                    continue;
                }
                break;
            }

            // For E[p][q] where the inner predicate p is neither positional nor indexable, the
            // predicates are swapped to E[q][p], working on copies, and the attempt repeated so q
            // can become the key lookup. A positional or indexable inner predicate ends the
            // attempt with null.
            if (p is FilterExpression)
            {
                // Sometimes we meet another FilterExpression before we meet the SlashExpression.
                // We must process that inner filter expression first.
                FilterExpression inner = (FilterExpression) p;
                if (!inner.isFilterIsPositional() && isIndexableFilter(inner.getFilter()) == 0)
                {
                    // if the inner filter is not indexable, swap the order of the predicates so that
                    // the outer filter gets the chance to be converted to a key

                    Expression @base = inner.getSelectExpression();
                    Expression f2 = inner.getFilter();
                    RebindingMap r = new RebindingMap();
                    FilterExpression e3 = new FilterExpression(
                            new FilterExpression(@base.copy(r), f.getFilter().copy(r)),
                            f2);
                    return tryToConvertFilterExpressionToKey(e3, visitor, contextIsDoc);
                }
                return null;
            }
            else if (p is SlashExpression)
            {
                TypeHierarchy th = getConfiguration().getTypeHierarchy();
                // The path is made absolute first; a null result ends the attempt.
                SlashExpression path = ((SlashExpression) p).tryToMakeAbsolute();
                if (path == null)
                {
                    return null;
                }
                Expression doc = path.getFirstStep();
                if (!th.isSubType(doc.getItemType(), NodeKindTest.DOCUMENT))
                {
                    // this optimization for relative paths is too risky; we are supposed to take the
                    // nearest ancestor of the context node, not the containing document.
                    return null;
                }
                return convertFilterExpressionToKey(f, visitor, doc);
            }

            return null;
        }

        /// <summary>
        /// Replaces E[K = V] by a key() lookup on a synthetic key whose match pattern selects E's
        /// nodes and whose use expression is K, the focus-dependent side; V is the value searched
        /// for. A non-indexable predicate leads to tryConvertingInnerPredicate unless the filter is
        /// positional. A key definition with the same pattern, use expression and default collation
        /// is reused. Returns null whenever a condition fails.
        /// </summary>
        private Expression convertFilterExpressionToKey(
                FilterExpression f, ExpressionVisitor visitor, Expression doc)
        {
            if (!isOptionSet(OptimizerOptions.CREATE_KEYS))
            {
                return null;
            }
            if (f.getFilter() is BooleanExpression)
            {
                // e.g. group[@cat='f' and pi] to group[@cat='f'][pi]
                f = expandComplexFilter(f.getSelectExpression(), f.getFilter());
            }
            TypeHierarchy th = getConfiguration().getTypeHierarchy();
            RetainedStaticContext env = f.getRetainedStaticContext();
            int inx = isIndexableFilter(f.getFilter());
            if (inx == 0)
            {
                if (f.isPositional(th))
                {
                    return null;
                }
                // try converting an inner predicate to a key. Note we're using
                // recursion here to handle multiple predicates, e.g. /x[int(@i)>0][p>2][q="z"]->key(/,'k1',"z")[@i>0][p>2]
                return tryConvertingInnerPredicate(f, visitor, doc);
            }
            // isIndexableFilter gives +1 when the left operand is the indexed part and -1 when the
            // right one is; isBackwards is true for +1 and picks lhs as indexablePart. For @cat =
            // 'f' the key uses @cat and searches for 'f'.
            bool isBackwards = inx > 0;
            Expression term = f.getSelectExpression().copy(new RebindingMap());
            // If the selection depends on anything beyond the context item, context document,
            // runtime environment and static context, such as a local variable, it cannot serve as
            // the fixed pattern of a key, so an inner predicate is tried instead.
            if ((term.getDependencies() & ~(StaticProperty.DEPENDS_ON_CONTEXT_ITEM | StaticProperty.DEPENDS_ON_CONTEXT_DOCUMENT |
                    StaticProperty.DEPENDS_ON_RUNTIME_ENVIRONMENT | StaticProperty.DEPENDS_ON_STATIC_CONTEXT)) != 0)
            {
                // Example: order[@backorder=1][../customer[@custId=current-grouping-key()]]
                // In this case, if we convert the inner predicate to a key, we lose the dependency on the context
                // item
                return tryConvertingInnerPredicate(f, visitor, doc);
            }
            // A relative path evaluated from a focus-dependent document expression is given a
            // leading RootExpression, so the key pattern is an absolute path.
            if (term is SlashExpression && !(doc is RootExpression) && (doc.getDependencies() &
                    StaticProperty.DEPENDS_ON_FOCUS) != 0)
            {
                // Handle ../customer[@custId=current-grouping-key()] by using an absolute path
                term = new SlashExpression(new RootExpression(), term);
            }
            ComparisonExpression filter = ((ComparisonExpression) f.getFilter().copy(new RebindingMap()));
            Expression indexablePart = isBackwards ? filter.getLhsExpression() : filter.getRhsExpression();
            Expression searched = isBackwards ? filter.getRhsExpression() : filter.getLhsExpression();

            // The indexed part may depend only on the context item, runtime environment and static
            // context, since a key's use expression is evaluated for each node when the index is
            // built.
            if ((indexablePart.getDependencies() &
                    ~(StaticProperty.DEPENDS_ON_CONTEXT_ITEM | StaticProperty.DEPENDS_ON_RUNTIME_ENVIRONMENT |
                      StaticProperty.DEPENDS_ON_STATIC_CONTEXT)) != 0)
            {
                // indexed value depends on current(), local variables, etc
                return null;
            }

            // Key patterns must select existing nodes of a single document: a selection that may
            // create new nodes or span several documents gives null. An unordered selection is
            // wrapped in a DocumentSorter to put it in document order.
            int props = term.getSpecialProperties();
            if ((props & StaticProperty.NO_NODES_NEWLY_CREATED) == 0 ||
                    (props & StaticProperty.SINGLE_DOCUMENT_NODESET) == 0)
            {
                return null;
            }

            if ((props & StaticProperty.ORDERED_NODESET) == 0)
            {
                DocumentSorter ds = new DocumentSorter(term);
                ExpressionTool.copyLocationInfo(term, ds);
                term = ds;
            }

            NodeSetPattern pattern = new NodeSetPattern(term);
            ItemType t0 = indexablePart.getItemType();
            // A use expression that yields nodes or other non-plain items is atomized first, so
            // @cat becomes its typed value; the item type is then re-read from the atomized form.
            if (!t0.isPlainType())
            {
                try
                {
                    indexablePart = Atomizer.makeAtomizer(indexablePart, null).simplify();
                }
                catch (XPathException e)
                {
                    return null;
                }
                ExpressionTool.copyLocationInfo(f, indexablePart);
                t0 = indexablePart.getItemType();
            }

            // When the comparison converts untyped operands to the other side's type, conversions
            // may be added to either side below, and the same flag is stored on the key
            // definition.
            bool convertsUntypedToOther = filter.convertsUntypedToOther();
            if (convertsUntypedToOther)
            {
                ItemType t1 = searched.getItemType().getAtomizedItemType();
                if (!t0.Equals(BuiltInAtomicType.ANY_ATOMIC) || !t1.Equals(BuiltInAtomicType.ANY_ATOMIC))
                {
                    bool indexablePartConverted = false;
                    if (t0.Equals(BuiltInAtomicType.ANY_ATOMIC) || t0.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
                    {
                        // converting indexed part to others
                        if (!t1.Equals(BuiltInAtomicType.UNTYPED_ATOMIC) &&
                                !th.isSubType(t1, BuiltInAtomicType.STRING) &&
                                !th.isSubType(t1, BuiltInAtomicType.ANY_ATOMIC))
                        {
                            AtomicType z = (AtomicType) t1;
                            if (NumericType.isNumericType(z))
                            {
                                z = BuiltInAtomicType.DOUBLE;
                            }
                            indexablePart = new AtomicSequenceConverter(indexablePart, z);
                            ((AtomicSequenceConverter) indexablePart).allocateConverterStatically(config, false);
                            indexablePartConverted = true;
                        }
                    }
                    if (!indexablePartConverted &&
                            (t1.Equals(BuiltInAtomicType.ANY_ATOMIC) || t1.Equals(BuiltInAtomicType.UNTYPED_ATOMIC)))
                    {
                        if (!t0.Equals(BuiltInAtomicType.UNTYPED_ATOMIC) &&
                                !th.isSubType(t0, BuiltInAtomicType.STRING) &&
                                !th.isSubType(t1, BuiltInAtomicType.ANY_ATOMIC))
                        {
                            AtomicType z = (AtomicType) t1;
                            if (NumericType.isNumericType(z))
                            {
                                z = BuiltInAtomicType.DOUBLE;
                            }
                            searched = new AtomicSequenceConverter(searched, z);
                            ((AtomicSequenceConverter) searched).allocateConverterStatically(config, false);
                        }
                    }
                }
            }
            StaticContext sc = visitor.getStaticContext();
            string collationName = sc.getDefaultCollationName();
            KeyManager km = sc.getKeyManager();
            KeyDefinitionSet keySet;
            StructuredQName keyName;
            // Look-up and creation happen under one lock on the KeyManager, so two threads
            // compiling the same filter cannot both create a key definition for it.
            lock (km)
            {
                keySet = km.findKeyDefinition(pattern, indexablePart, collationName);
                if (keySet == null)
                {
                    Saxon.Hej.Configuration config = getConfiguration();
                    // A fresh stack frame is built for the key: slots for the pattern's selection
                    // are allocated from 0, and the use expression's slots follow from the
                    // returned number ss.
                    SlotManager stackFrameMap = config.makeSlotManager();
                    int ss = ExpressionTool.allocateSlots(pattern.getSelectionExpression(), 0, stackFrameMap);
                    ExpressionTool.allocateSlots(indexablePart, ss, stackFrameMap);
                    StringCollator collator;
                    try
                    {
                        collator = config.getCollation(collationName);
                    }
                    catch (XPathException e)
                    {
                        // An unknown default collation abandons the rewrite.
                        return null;
                    }
                    // The synthetic name is saxon:kk followed by 100 plus the number of key
                    // definitions already present; with three existing definitions it is kk103.
                    keyName = new StructuredQName(
                            "saxon", NamespaceConstant.SAXON, "kk" + (100 + km.getNumberOfKeyDefinitions()));
                    KeyDefinition key = new KeyDefinition(
                            new SymbolicName(169, keyName),
                            pattern,
                            indexablePart,
                            collationName,
                            collator);
                    key.setPackageData(f.getPackageData());
                    key.setIndexedItemType((BuiltInAtomicType) t0.getPrimitiveItemType());
                    key.setConvertUntypedToOther(convertsUntypedToOther);
                    key.setStackFrameMap(stackFrameMap);
                    // A value comparison (eq) marks the key for strict comparison; a general
                    // comparison leaves the default.
                    if (f.getFilter() is ValueComparison)
                    {
                        key.setStrictComparison(true);
                    }
                    try
                    {
                        km.addKeyDefinition(keyName, key, true, getConfiguration());
                    }
                    catch (XPathException e)
                    {
                        // Adding the synthetic definition is not expected to fail here, so a
                        // failure is rethrown as an AssertionError rather than handled.
                        throw new AssertionError(e);
                    }

                    keySet = km.getKeyDefinitionSet(keyName);
                }
                else
                {
                    keyName = keySet.getKeyName();
                }
            }

            // For a filter of the kind E[K=V1], the call evaluates as key(name, V1!key(name, E)). We
            // can't just use E as the second argument of the key function because the key value
            // has to belong to the same document as the candidate nodes that are put in as the first
            // argument.

            Expression result;
            // When the document expression may give several documents, the result is for $dd in D
            // return key(name, V, $dd), with D wrapped in a DocumentSorter when it lacks
            // ORDERED_NODESET; the variable name embeds the ForExpression's hash code. A single
            // document is passed to key() directly.
            if (doc.getCardinality() != StaticProperty.ALLOWS_ONE)
            {
                // If the context document is not a singleton, we have to set up a for loop to iterate over
                // each of the documents.
                ForExpression forc = new ForExpression();
                forc.setRequiredType(SequenceType.makeSequenceType(doc.getItemType(), doc.getCardinality()));
                forc.setVariableQName(new
                        StructuredQName("vv", NamespaceConstant.SAXON_GENERATED_VARIABLE, "dd" + forc.GetHashCode()));
                Expression d = doc;
                if (!d.hasSpecialProperty(StaticProperty.ORDERED_NODESET))
                {
                    // we need to eliminate duplicates, which is what a document sorter does
                    d = new DocumentSorter(d);
                }
                forc.setSequence(d);

                LocalVariableReference dr = new LocalVariableReference(forc);

                result = KeyFn.internalKeyCall(km, keySet, keyName.getEQName(), searched, dr, env);
                forc.setAction(result);
                result = forc;
            }
            else
            {
                result = KeyFn.internalKeyCall(km, keySet, keyName.getEQName(), searched, doc, env);
            }

            ExpressionTool.copyLocationInfo(f, result);
            trace("Replaced filter expression with call to key function: ", result);
            return result;
        }

        /// <summary>
        /// For E[p][q] whose outer predicate q cannot be indexed, converts E[p] to a key lookup and
        /// reapplies q as a filter on the result, giving key(...)[q]. Because
        /// convertFilterExpressionToKey calls back here, several predicates are peeled off one
        /// level at a time. Returns null when the base is not a filter or the inner conversion
        /// fails.
        /// </summary>
        private Expression tryConvertingInnerPredicate(FilterExpression f, ExpressionVisitor visitor, Expression doc)
        {
            Expression containedExpr = f.getSelectExpression();
            if (containedExpr is FilterExpression)
            {
                Expression outerFilter = f.getFilter();
                Expression key = convertFilterExpressionToKey((FilterExpression) containedExpr, visitor, doc);
                if (key != null)
                {
                    FilterExpression fe = new FilterExpression(key, outerFilter);
                    ExpressionTool.copyLocationInfo(f, fe);
                    return fe;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        ///  <summary>
        /// Test whether a path expression is of the form E1/E2/.../X[F], where the last step is a
        /// non-positional filter, returning a filter expression with the predicate moved to the
        /// outer level of the path if so.
        /// </summary>
        /// <param name="pathExp">The path expression</param>
        /// <param name="th">the type hierarchy cache</param>
        /// <returns>The resulting filter expression, or null if the pattern was not recognized.
        /// </returns>
        public override FilterExpression convertToFilterExpression(SlashExpression pathExp, TypeHierarchy th)
        {
            // Splits the path into leading steps and a last step; when the last step is a filter
            // with a non-positional predicate, the predicate moves outside the whole path.
            // a/b/c[@x='1'] gives steps [a, b], the path is rebuilt right to left as a/b/c, and
            // the result is (a/b/c)[@x='1']. This holds because a non-positional predicate sees
            // the same context node either way. An and-predicate is split into a chain of filters;
            // a non-filter or positional last step gives null.
            Expression first = pathExp.getFirstStep();
            Expression next = pathExp.getRemainingSteps();
            IList<Expression> steps = new List<Expression>(3);
            steps.Add(first);
            while (next is SlashExpression)
            {
                first = ((SlashExpression) next).getFirstStep();
                steps.Add(first);
                next = ((SlashExpression) next).getRemainingSteps();
            }

            if (next is FilterExpression && !((FilterExpression) next).isPositional(th))
            {
                Expression predicate = ((FilterExpression) next).getFilter();
                Expression select = ((FilterExpression) next).getSelectExpression();
                // A filter directly under the last one, as in a/b/c[p1][p2], makes the rebuilt
                // path go through this method again, so the result is ((a/b/c)[p1])[p2].
                bool doubleFilter = select is FilterExpression;

                // promote the last filter so G/K[P] becomes filter(G/K, P)

                for (int i = steps.Count - 1; i >= 0; i--)
                {
                    select = ExpressionTool.makePathExpression(steps[i], select);
                    ExpressionTool.copyLocationInfo(pathExp, select);
                }
                if (select is SlashExpression &&
                        doubleFilter)
                {
                    // if we have E1[p1]/(E2[p2]) then try to convert to filter(E1, p1)/filter(E2, p2)
                    FilterExpression e = convertToFilterExpression((SlashExpression) select, th);
                    if (e != null)
                    {
                        select = e;
                    }
                }
                if (predicate is BooleanExpression)
                {
                    // e.g. rangeSet/DataBlock[CompositeValue/valueScale[text()=$code)]/doubleOrNilReasonTupleList[
                    //        index=$posn and not(@nilReason eq "inapplicable") and number(.) ge ($rmin[$posn] idiv 1) and
                    //        number(.) le ($rmax[$posn] idiv 1)]
                    return expandComplexFilter(select, predicate);
                }
                FilterExpression result = new FilterExpression(select, predicate);
                ExpressionTool.copyLocationInfo(pathExp, result);
                trace("Moved predicate to outer level of path expression: ", result);
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Applies each conjunct of an and-predicate as its own filter, in the order
        /// listAndComponents gives them: base[a and b and c] becomes base[a][b][c]. Each new filter
        /// takes location information from the expression it wraps.
        /// </summary>
        private FilterExpression expandComplexFilter(Expression @base, Expression predicate)
        {
            IList<Expression> filters = new List<Expression>(4);
            BooleanExpression.listAndComponents(predicate, filters);
            foreach (Expression pred in filters)
            {
                FilterExpression fe = new FilterExpression(@base, pred);
                ExpressionTool.copyLocationInfo(@base, fe);
                @base = fe;
            }
            trace("Split composite predicate into multiple predicates: ", @base);
            return (FilterExpression) @base;
        }

        
        ///<summary>
        /// Determine whether a filter expression is indexable. Returns a non-zero value if the filter
        /// is of the form P1 = C1, or P1 eq C1, where P1 contains no free variables or calls on current() etc,
        /// and C1 contains no dependencies on the context item.
        /// </summary>
        ///<param name="filter">the filter expression to be tested</param>
        ///<returns>0 if the filter is not indexable; +1 if in the filter <code>lhs = rhs</code> the lhs is the
        /// indexed part; -1 if the rhs is the indexed part.</returns>

        public override int isIndexableFilter(Expression filter)
        {
            // Only comparisons whose singleton operator is eq qualify, which takes in both = and
            // eq forms; which side is indexed is decided by isIndexableComparison.
            if (filter is ComparisonExpression &&
                    ((ComparisonExpression) filter).getSingletonOperator() == Token.FEQ)
            {
                return isIndexableComparison((ComparisonExpression) filter);
            }
            return 0;
        }

        ///<summary>
        /// Determine whether a comparison is indexable. Returns a non-zero value if one operand
        /// depends on the focus and uses no local variables, while the other does not depend on the focus.
        /// </summary>
        /// <param name="filter">the filter expression to be tested</param>
        ///<returns>0 if the filter is not indexable; +1 if in the filter <code>lhs = rhs</code> the lhs is the
        /// indexed part; -1 if the rhs is the indexed part.</returns>

        private static int isIndexableComparison(ComparisonExpression filter)
        {
            // Comparisons of class GeneralComparison10 are never indexed.
            if (filter is GeneralComparison10)
            {
                return 0;
            }
            Expression lhs = filter.getLhsExpression();
            Expression rhs = filter.getRhsExpression();
            bool lhsDependsOnFocus = ExpressionTool.dependsOnFocus(lhs);
            bool lhsUsesLocals = (lhs.getDependencies() & StaticProperty.DEPENDS_ON_LOCAL_VARIABLES) != 0;
            bool rhsDependsOnFocus = ExpressionTool.dependsOnFocus(rhs);
            bool rhsUsesLocals = (rhs.getDependencies() & StaticProperty.DEPENDS_ON_LOCAL_VARIABLES) != 0;
            // One side must depend on the focus and use no local variables, and the other must not
            // depend on the focus. For @cat = $g with a global $g the result is +1, $g = @cat
            // gives -1, and @a = @b, where both sides depend on the focus, gives 0.
            if (lhsDependsOnFocus && !rhsDependsOnFocus && !lhsUsesLocals)
            {
                return 1;
            }
            if (rhsDependsOnFocus && !lhsDependsOnFocus && !rhsUsesLocals)
            {
                return -1;
            }
            return 0;
        }

        ///<summary>
        /// Factory method to make a grounded value that wraps the supplied sequence and supports indexing.
        /// </summary>
        ///<param name="iter">the supplied node iterator</param>
        /// <returns>a ground value that wraps the iterator and supports indexing</returns>

        public override GroundedValue makeIndexedValue(SequenceIterator iter)
        {
            // Delegates to SearchableValue, which wraps the iterator's items.
            return SearchableValue.makeSearchableValue(iter);
        }

        public override void optimizeNodeSetPattern(NodeSetPattern pattern)
        {
            // Only a pattern selecting a global variable reference is changed: that variable is
            // marked for indexing. Other patterns are left as they are.
            Expression exp = pattern.getSelectionExpression();
            if (exp is GlobalVariableReference)
            {
                Binding b = ((GlobalVariableReference) exp).getBinding();
                if (b is GlobalVariable)
                {
                    ((GlobalVariable) b).setIndexedVariable();
                }
            }
        }

        public override void prepareForStreaming(Expression exp)
        {
            // Calls prepareForStreaming on each expression that
            // ExpressionTool.processExpressionTree visits, starting at exp; the action returns
            // false for every node and ignores its object argument.
            ExpressionTool.processExpressionTree(exp, new object(), new ExpressionAction((Expression expr, object obj) =>
            {
                expr.prepareForStreaming();
                return false;
            }));
        }

        public override Sequence evaluateStreamingArgument(Expression expr, XPathContext context)
        {
            // The posture drives the result: with no known posture the base optimizer decides, a
            // grounded argument is evaluated eagerly into a sequence, and any other known posture
            // yields the empty sequence.
            PostureAndSweep ps = Streamability.getPostureAndSweepIfKnown(expr);
            if (ps == null)
            {
                return base.evaluateStreamingArgument(expr, context);
            }
            else if (ps.getPosture() == Posture.GROUNDED)
            {
                return ExpressionTool.eagerEvaluate(expr, context);
            }
            else
            {
                return EmptySequence.getInstance();
            }
        }

        /// <summary>
        /// Decides whether a path's results need sorting into document order, looking through an
        /// ItemChecker for a node test on the first step. A first step of at most one item followed
        /// by an ordered tail needs no sort, so the path is returned. A variable followed by an
        /// ordered tail gets a ConditionalSorter that sorts only when exists($v from item 2), that
        /// is when the variable holds two or more items. Anything else keeps the sorter.
        /// </summary>
        public override Expression makeConditionalDocumentSorter(DocumentSorter sorter, SlashExpression path)
        {
            Expression first = path.getFirstStep();
            Expression a = first;
            if (first is ItemChecker && ((ItemChecker) first).getRequiredType() is NodeTest)
            {
                a = ((ItemChecker) first).getBaseExpression();
            }
            int tailProps = path.getRemainingSteps().getSpecialProperties();
            if (!Cardinality.allowsMany(a.getCardinality()) &&
                    (tailProps & StaticProperty.ORDERED_NODESET) != 0)
            {
                // a singleton start with an ordered tail needs no sorting
                return path;
            }
            else if (a is VariableReference && (tailProps & StaticProperty.ORDERED_NODESET) != 0)
            {
                // sort only if the variable holds more than one item
                Expression tail = new TailExpression(first.copy(new RebindingMap()), 2);
                return new ConditionalSorter(
                        SystemFunction.makeCall("exists", sorter.getRetainedStaticContext(), tail), sorter);
            }
            else
            {
                return sorter;
            }
        }

        /// <summary>
        /// Potentially replace a call on a user-defined function by an inline copy of the
        /// function body, if the function is suitable for inlining.
        /// </summary>
        /// <param name="functionCall">the function call to be inlined</param>
        /// <param name="visitor">the ExpressionVisitor</param>
        /// <param name="contextItemType">Information about the context item type</param>
        /// <returns>the inlined expression, or the original function call</returns>

        public override Expression tryInlineFunctionCall(UserFunctionCall functionCall,
                ExpressionVisitor visitor, ContextItemStaticInfo contextItemType)
        {
            // Replaces a call to a user function by a copy of its body when INLINE_FUNCTIONS is on
            // and the function is judged suitable; a call already being inlined comes back as is,
            // which stops re-entry. Suitability is computed once, stored with setInlineable and
            // read from isInlineable on later calls. A function with declared streamability is
            // never inlined. Any XPathException while processing the copy returns the call
            // unchanged.
            if (!isOptionSet(OptimizerOptions.INLINE_FUNCTIONS))
            {
                return functionCall;
            }

            if (functionCall.isBeingInlined())
            {
                return functionCall;
            }

            
            
            UserFunction fn = functionCall.getFunction();
            Saxon.Ejava.util.Optional<bool> fnIsSmall = fn.isInlineable();
            bool suitable;
            
            if (fn.getDeclaredStreamability() != FunctionStreamability.UNCLASSIFIED)
            {
                // Don't inline a function that has a declared streamability category
                suitable = false;
            }
            else if (!fnIsSmall.isPresent())
            {
                // A function whose body is not yet available keeps the call, and nothing is
                // cached, so a later call can decide again.
                if (fn.getBody() == null)
                {
                    return functionCall;
                }

                // Rule out recursion
                IList<UserFunction> called = new List<UserFunction>(10);
                // The body must call no user functions at all, which also excludes recursion, must
                // not change the XSLT context, must stay within THRESHOLD_FOR_FUNCTION_INLINING in
                // size, must not be a memo function or depend on the focus, and must come from the
                // same package as the call.
                ExpressionTool.gatherCalledFunctions(fn.getBody(), called);
                suitable = (
                        called.Count == 0 &&
                        !ExpressionTool.changesXsltContext(fn.getBody()) &&
                        ExpressionTool.expressionSize(fn.getBody()) <= config.getConfigurationProperty(Feature<int>.THRESHOLD_FOR_FUNCTION_INLINING) &&
                        !fn.isMemoFunction() &&
                        !ExpressionTool.dependsOnFocus(fn.getBody()) &&
                        functionCall.getRetainedStaticContext().getPackageData() == fn.getPackageData()
                );
                fn.setInlineable(suitable);
            }
            else
            {
                suitable = fnIsSmall.@get();
            }

            if (suitable)
            {
                // The call's being-inlined flag and the visitor's inlining flag are set while the
                // copy is processed; the visitor flag is restored in the finally block whatever
                // happens.
                functionCall.setBeingInlined(true);
                fn.markAsInlined();
                bool inlining = visitor.isInliningFunctions();
                visitor.setInliningFunctions(true);
                Expression inlineBody = fn.getBody().copy(new RebindingMap());
                inlineBody.setRetainedStaticContext(fn.getRetainedStaticContext());
                UserFunctionParameter[] params_ = fn.getParameterDefinitions();
                // Parameters are wrapped from last to first, so the first parameter's let ends up
                // outermost: f($a, $b) becomes let $a := arg0 return let $b := arg1 return body.
                // Each argument is copied, and references to the parameter inside the body are
                // rebound to the new let.
                for (int p = params_.Length - 1; p >= 0; p--)
                {
                    UserFunctionParameter ufp = params_[p];
                    LetExpression let = new LetExpression();
                    let.setRequiredType(ufp.getRequiredType());
                    let.setVariableQName(ufp.getVariableQName());
                    let.setSequence(functionCall.getArg(p).copy(new RebindingMap()));
                    let.setAction(inlineBody);
                    let.setRetainedStaticContext(fn.getRetainedStaticContext());
                    ExpressionTool.rebindVariableReferences(inlineBody, ufp, let);
                    inlineBody = let;
                }
                try
                {
                    StructuredQName fnName = fn.getFunctionName();
                    trace("Moved function " + (fnName == null ? "(anonymous)" : fnName.getDisplayName()) + 
                                  " inline: ", inlineBody);
                    // The wrapped body is simplified, type-checked with warnings suppressed and
                    // optimized as a component body before it replaces the call.
                    inlineBody = inlineBody.simplify();
                    bool suppressWarnings = visitor.isSuppressWarnings();
                    visitor.setSuppressWarnings(true);
                    inlineBody = inlineBody.typeCheck(visitor, contextItemType);
                    inlineBody = ExpressionTool.optimizeComponentBody(inlineBody, null, visitor, contextItemType, true);
                    // Unless the function's determinism is PROACTIVE, the inlined body gets the
                    // NO_NODES_NEWLY_CREATED property.
                    if (fn.getDeterminism() != UserFunction.Determinism.PROACTIVE)
                    {
                        inlineBody.setStaticProperty(StaticProperty.NO_NODES_NEWLY_CREATED);
                    }
                    visitor.setSuppressWarnings(suppressWarnings);
                    functionCall.setBeingInlined(false);
                    return inlineBody;
                }
                catch (XPathException err)
                {
                    return functionCall;
                }
                finally
                {
                    visitor.setInliningFunctions(inlining);
                }
            }
            else
            {
                return functionCall;
            }
        }

        
        ///<summary>
        /// Try a switch operation
        /// Conditions:
        /// 1. CHOOSE must have four or more branches
        /// 2. All the conditions must have the form operand1 = expr, or operand/atomized-value() = expr,
        ///    where operand1 and operand are the same in every case.
        /// 3. The type of the expressions is known statically to be atomic
        /// 4. atomized-value() can be ignored if the type of operand is xs:string or xs:untypedAtomic
        ///
        ///</summary>
        ///<param name="choose">the expression being converted to a switch</param>
        ///<param name="visitor">expression visitor</param>
        ///<returns>the expression after conversion</returns>

        public override Expression trySwitch(Saxon.Hej.expr.instruct.Choose choose, ExpressionVisitor visitor)
        {
            // Rewrites an xsl:choose of four or more conditions into a SwitchExpression when every
            // non-default condition tests one common operand for equality with an atomic literal;
            // needs an EE target and the SWITCH option. A last condition whose effective boolean
            // value is always true becomes the default action, and without one the default is the
            // empty sequence. An unsuitable condition, a different default collation, an unknown
            // collation or a failed index build returns choose unchanged.
            if (!"EE".Equals(visitor.getTargetEdition()) || !isOptionSet(OptimizerOptions.SWITCH))
            {
                return choose;
            }

            if (choose.getNumberOfConditions() < 4)
            {
                return choose;
            }

            // Check that the format of the conditions is conformant

            SwitchExpression.SwitchCaseInfo info = new SwitchExpression.SwitchCaseInfo();
            // info gathers, across all conditions, the common operand, its primitive type, the
            // value and action lists and the collation; processSwitchCondition fills it one
            // condition at a time.
            info.commonlhs = null;
            info.commontype = null;
            info.index = new Dictionary<AtomicMatchKey, Expression>(choose.getNumberOfConditions());
            string defaultCollation = choose.getRetainedStaticContext().getDefaultCollationName();
            try
            {
                info.collation = getConfiguration().getCollation(defaultCollation);
            }
            catch (XPathException e)
            {
                return choose;
            }
            info.defaultAction = Literal.makeEmptySequence();
            int n = choose.getNumberOfConditions();
            for (int i = 0; i < n; i++)
            {
                Expression condition = choose.getCondition(i);
                // Only the last condition is checked as the otherwise clause; a true() literal in
                // any earlier position goes to processSwitchCondition, which refuses it because it
                // is not a comparison.
                if (i == n - 1 && Literal.hasEffectiveBooleanValue(condition, true))
                {
                    // it's the "otherwise" clause
                    info.defaultAction = choose.getAction(i);
                }
                else
                {
                    if (!defaultCollation.Equals(condition.getRetainedStaticContext().getDefaultCollationName()))
                    {
                        return choose;
                    }
                    if (!processSwitchCondition(condition, choose.getAction(i), info))
                    {
                        return choose;
                    }
                }
            }

            if (!info.makeIndex())
            {
                // Returns the original choose when the index cannot be built.
                return choose;
            }

            return new SwitchExpression(info);
        }

        ///<summary>
        /// Process one condition of a CHOOSE expression to establish whether it is suitable for
        /// rewriting as a switch
        ///</summary>
        ///<param name="condition">the condition, whose format is SWITCH='literal' or
        /// SWITCH=literal</param>
        ///<param name="action">the action to be taken if this condition is true (or one of the conditions is true)</param>
        ///<param name="info">information about the switch target and the collation to be used</param>
        ///<returns>false if this condition is unsuitable</returns>

        private bool processSwitchCondition(Expression condition, Expression action, SwitchExpression.SwitchCaseInfo info)
        {
            // Accepts a value comparison with eq whose right side is an atomic literal, or an or
            // of such comparisons sharing this action: $x eq 'a' or $x eq 'b' adds 'a' and 'b',
            // both with this action. The first accepted condition fixes the common operand and the
            // literal's primitive type, which must be ordered; later ones must repeat that operand
            // and type. General comparisons and date or time literals are refused.
            if (condition is OrExpression)
            {
                return processSwitchCondition(((OrExpression) condition).getLhsExpression(), action, info) &&
                        processSwitchCondition(((OrExpression) condition).getRhsExpression(), action, info);
            }

            if (!(condition is ComparisonExpression))
            {
                return false;
            }
            
            if (condition is GeneralComparison)
            {
                return false;
            }

            if (((ComparisonExpression) condition).getSingletonOperator() != Token.FEQ)
            {
                return false;
            }

            Expression lhs = ((ComparisonExpression) condition).getLhsExpression();
            Expression rhs = ((ComparisonExpression) condition).getRhsExpression();
            if (!Literal.isAtomic(rhs))
            {
                return false;
            }

            // With an UntypedNumericComparer, the operand is taken as a copy converted from
            // untyped to xs:double, so it lines up with numeric literals.
            if (((ComparisonExpression) condition).getAtomicComparer() is UntypedNumericComparer)
            {
                lhs = new UntypedSequenceConverter(
                        lhs.copy(new RebindingMap()),
                        BuiltInAtomicType.DOUBLE);
            }

            if (info.commonlhs == null)
            {
                info.commonlhs = lhs;
                info.commontype = (BuiltInAtomicType) rhs.getItemType().getPrimitiveItemType();
                if (!info.commontype.isOrdered(false))
                {
                    return false;
                }
            }
            else
            {
                if (!info.commonlhs.isEqual(lhs))
                {
                    return false;
                }

                if (!info.commontype.Equals(rhs.getItemType().getPrimitiveItemType()))
                {
                    return false;
                }
            }

            AtomicValue value = (AtomicValue) ((Literal) rhs).getGroundedValue();
            if (value is CalendarValue)
            {
                return false; // dates are more complicated
            }
            
            // Value and action are appended together, keeping the two lists index-aligned for
            // makeIndex.
            info.values.Add(value);
            info.actions.Add(action);
            return true;
        }

        /// <summary>
        /// Traverse an "or" expression, returning a List that contains an entry for each
        /// sub-expression, combined across both arms.
        /// </summary>
        ///     <param name="commonParts">the number of common parts found</param>
        ///     <param name="visitor">the expression visitor</param>
        ///     <param name="contextItemType">the static type of the context item</param>
        ///     <param name="map">a multimap that associates an expression on the LHS with
        /// one or more expressions of the form X = Y where X is the LHS and Y is on the RHS</param>
        ///     <param name="otherExps">other expressions, which are not of the form X = Y</param>
        ///     <param name="expr">the expression to be traversed</param>
        /// <returns>the number of common subexpressions found</returns>

        public int gatherOrExpressions(
                int commonParts, ExpressionVisitor visitor, ContextItemStaticInfo contextItemType, 
                Dictionary<Expression, IList<Expression>> map,
                IList<Expression> otherExps, 
                Expression expr) 
        {
            // Walks an or-tree and sorts its leaves: eq and = comparisons go to
            // comparisonExprFixup, which groups them by left operand into map and counts repeats
            // in commonParts; everything else goes to otherExps. commonParts is threaded through
            // the recursion and returned rather than kept in a field.
            if (expr is OrExpression)
            {
                OrExpression exp2 = (OrExpression) expr;
                commonParts = gatherOrExpressions(commonParts, visitor, contextItemType, map, otherExps, 
                        exp2.getLhsExpression());
                commonParts = gatherOrExpressions(commonParts, visitor, contextItemType, map, otherExps, 
                        exp2.getRhsExpression());
                return commonParts;
               
            } 
            else if (expr is ComparisonExpression)
            {
                ComparisonExpression exp2 = (ComparisonExpression) expr;
                int op;
                // The operator comes from getOperator for binary comparisons and
                // getSingletonOperator for constant comparers; any other kind of comparison is
                // kept aside unchanged.
                if (exp2 is BinaryExpression)
                {
                    op = ((BinaryExpression) expr).getOperator();
                } 
                else if (exp2 is CompareToConstant)
                {
                    op = ((CompareToConstant) expr).getSingletonOperator();
                } 
                else
                {
                    otherExps.Add(expr);
                    return commonParts;
                }

                Expression left = exp2.getLhsExpression();
                Expression right = exp2.getRhsExpression();

                if (!exp2.convertsUntypedToOther())
                {
                    // if untyped data is compared with a string (for example), then it may need to be
                    // converted to a date and compared with each item until a match is found, so the 
                    // generated general comparison that atomizes it isn't equally good.
                    
                    if (left.getItemType().getUType().overlaps(UType.UNTYPED_ATOMIC) &&
                            !UType.STRING_LIKE.subsumes(right.getItemType().getUType()) ||
                            right.getItemType().getUType().overlaps(UType.UNTYPED_ATOMIC) &&
                            !UType.STRING_LIKE.subsumes(left.getItemType().getUType()))
                    {
                        // For example, an untyped @date compared with a date literal is kept as it
                        // stands, because the other operand is not string-like.
                        otherExps.Add(expr);
                        return commonParts;
                    }
                }
                
                if (op == Token.FEQ || op == Token.EQUALS)
                {
                    // It's worth sorting both sides if either can be multiple and we're not in backwards compatibility mode

                    TypeHierarchy th = getConfiguration().getTypeHierarchy();
                    
                    // Only eq and = comparisons reach the grouping step; lt, ne and the others
                    // fall through to otherExps.
                    commonParts = comparisonExprFixup(commonParts, map, otherExps, th, expr, left, right);
                    return commonParts;
                } 
            }
            otherExps.Add(expr);
            return commonParts;
        }

        /// <summary>
        /// Try to optimize an "or" expression having the form (a=b or a=c or ...))
        /// </summary>
        /// <param name="visitor">the expression visitor</param>
        /// <param name="contextItemType">the static type of the context item</param>
        /// <param name="orExpr">the original "or" expression</param>
        /// <returns>the original expression if no optimization is possible; otherwise, the optimized expression</returns>
        public override Expression tryGeneralComparison(
                ExpressionVisitor visitor, ContextItemStaticInfo contextItemType,
                OrExpression orExpr)
        {
    
            // Rewrites a = b or a = c or ... by grouping equality tests on the same left operand
            // into one general comparison against a block of right operands. Grouping needs at
            // least two comparisons repeating an earlier left operand: $a = 1 or $a = 2 or $a = 3
            // gives commonParts 2 and becomes $a = (1, 2, 3), while $a = 1 or $a = 2 or $b = 3
            // gives 1 and is left unchanged.
            int commonParts = 0;
            Dictionary<Expression, IList<Expression>> map = new Dictionary<Expression, IList<Expression>>();
            IList<Expression> otherExps = new List<Expression>();
                
            commonParts = gatherOrExpressions(commonParts, visitor, contextItemType, map, otherExps, orExpr);
    
            if (commonParts <= 1)
            {
                return orExpr; // not optimizable
            }
    
            Expression result = null, tail = null;
    
            RetainedStaticContext rsc = orExpr.getRetainedStaticContext();
            foreach (KeyValuePair<Expression, IList<Expression>> entry in map) {
                // Each group becomes a GeneralComparison20 of its left operand against a block of
                // its right operands, so a left operand seen once gives a one-item block. Groups
                // are joined by or in the order the dictionary enumerates them.
                Expression generalComp = new GeneralComparison20(
                        entry.Key, Token.EQUALS, Block.makeBlock(entry.Value));
                generalComp.setRetainedStaticContext(rsc);
                Expression te = generalComp.typeCheck(visitor, contextItemType);
                if (te != null)
                {
                    generalComp = te;
                }
                if (tail != null)
                {
                    result = new OrExpression(tail, generalComp);
                    tail = result;
                } 
                else
                {
                    tail = generalComp;
                    result = tail;
                }
            }
            tail = result;
            // Leftover disjuncts are appended with or after the grouped comparisons.
            foreach (Expression other in otherExps)
            {
                if (tail != null)
                {
                    result = new OrExpression(tail, other);
                    tail = result;
                } 
                else
                {
                    tail = other;
                }
            }
            // Attempt further optimization of the bundled GeneralComparisons
            if (result != null)
            {
                // The combined expression is type-checked and optimized; if that leaves a single
                // GeneralComparison it goes to optimizeGeneralComparison, which may turn a long
                // literal block into a map lookup.
                result = result.typeCheck(visitor, contextItemType).optimize(visitor, contextItemType);
                if (result is GeneralComparison)
                {
                   return optimizeGeneralComparison(visitor, (GeneralComparison) result, false, contextItemType);
                }
                else
                {
                    return result;
                }
            }
            return orExpr;
        }
        
        /// <summary>
        /// Adds one equality test to map under its left operand. The first test for an operand
        /// creates its list without counting; each later one appends its right operand and adds one
        /// to commonParts. A value comparison in which one side may be xs:untypedAtomic while the
        /// other may be a string or untyped value goes to otherExp instead.
        /// </summary>
        private int comparisonExprFixup(int commonParts, Dictionary<Expression, IList<Expression>> map,
                IList<Expression> otherExp, TypeHierarchy th, Expression second, Expression left, 
                Expression right) 
        {
            bool isValueComparison = second is ValueComparison;
            
            bool leftIsUntypedAtomic =
                (isValueComparison &&
                 (left.getSpecialProperties() & StaticProperty.NOT_UNTYPED_ATOMIC) == 0 &&
                 th.relationship(left.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT &&
                 (th.relationship(right.getItemType(), BuiltInAtomicType.STRING) != Affinity.DISJOINT ||
                  th.relationship(right.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT)
                );
                
                
            bool rightIsUntypedAtomic = isValueComparison &&
                (right.getSpecialProperties() & StaticProperty.NOT_UNTYPED_ATOMIC) == 0 && 
                    th.relationship(right.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT && 
                    (th.relationship(left.getItemType(), BuiltInAtomicType.STRING) != Affinity.DISJOINT ||
                            th.relationship(left.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT);   
                
            // A comparison involving an untypedAtomic operand can't be bundled, because we don't
            // know whether the untypedAtomic value should be compared with string or numeric values.
            
            if (leftIsUntypedAtomic || rightIsUntypedAtomic)
            {
                otherExp.Add(second);
            } 
            else if (!(map.ContainsKey(left)))
            {
                // it's the first entry
                IList<Expression> x = new List<Expression>();
                x.Add(right);
                MapUtils.Put(map, left, x);
            }
            else
            {
                // we've had one or more before
                MapUtils.Get(map, left).Add(right);
                commonParts++;
            }
            return commonParts;
        }
        
        /// <summary>
        /// Delegates to GlobalExtractor when EXTRACT_GLOBALS is on; otherwise returns null.
        /// </summary>
        public override Expression promoteExpressionsToGlobal(Expression expr,
                GlobalVariableManager globalVariableManager, ExpressionVisitor visitor)
        {
            if (isOptionSet(OptimizerOptions.EXTRACT_GLOBALS))
            {
                GlobalExtractor extractor = new GlobalExtractor(expr, globalVariableManager, visitor);
                return extractor.extractGlobals();
            }
            else
            {
                return null;
            }
        }

        ///<summary>Perform common subexpression elimination</summary>
        ///<param name="in">the expression to be optimized</param>
        ///<returns>typically, an expression that has CSE extracted into local variables</returns>

        public override Expression eliminateCommonSubexpressions(Expression @in)
        {
            // Runs CommonSubexpressionPromoter when COMMON_SUBEXPRESSIONS is on, otherwise returns
            // the input untouched.
            if (isOptionSet(OptimizerOptions.COMMON_SUBEXPRESSIONS))
            {
                return new CommonSubexpressionPromoter(this).promoteCommonSubexpressions(@in);
            }
            else
            {
                return @in;
            }
        }



        /// <summary>
        /// Only an xsl:for-each, and only when multithreading is allowed, becomes a
        /// MultithreadedForEach with the same select, action and thread-count expressions and the
        /// same instruction flag; anything else is returned as it is.
        /// </summary>
        public override Expression generateMultithreadedInstruction(Expression instruction)
        {
            if (instruction is ForEach && config.getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING))
            {
                ForEach fe = (ForEach) instruction;
                MultithreadedForEach mfe = new MultithreadedForEach(fe.getSelectExpression(),
                        fe.getActionExpression(), false, fe.getNumberOfThreadsExpression());
                mfe.setInstruction(fe.isInstruction());
                return mfe;
            }
            else
            {
                return instruction;
            }
        }

        /// <summary>
        /// Optimize an xsl:number instruction
        /// </summary>
        /// <param name="ni">The xsl:number instruction</param>
        /// <param name="contextInfo">Information about the context item</param>
        /// <returns>The optimized expression</returns>
        public override Expression optimizeNumberInstruction(NumberInstruction ni, ContextItemStaticInfo contextInfo)
        {
            // Replaces an xsl:number with level any and the context item as select by a synthetic
            // accumulator that counts matching nodes in document order, read with
            // accumulator-before. Returns null when there is no count pattern and the context type
            // is not a name test, when a pattern uses variables or sets current(), when the
            // context may be an attribute or namespace node, or when rule ranking fails. The third
            // matching node sees 3.
            if (ni.getLevel() == NumberInstruction.ANY && ni.getSelect() is ContextItemExpression)
            {
                Pattern count = ni.getCount();
                if (count == null)
                {
                    ItemType type = contextInfo.getItemType();
                    if (type is NameTest)
                    {
                        count = new NodeTestPattern((NameTest) type);
                    }
                    else
                    {
                        return null;
                    }
                }
                Pattern from = ni.getFrom();
                if (Pattern.patternContainsVariable(count) || Pattern.patternContainsVariable(from))
                {
                    return null;
                }
                if (count is PatternThatSetsCurrent || from is PatternThatSetsCurrent)
                {
                    return null;
                }
                TypeHierarchy th = getConfiguration().getTypeHierarchy();
                if (th.relationship(contextInfo.getItemType(), NodeKindTest.ATTRIBUTE) != Affinity.DISJOINT)
                {
                    return null;
                }
                if (th.relationship(contextInfo.getItemType(), NodeKindTest.NAMESPACE) != Affinity.DISJOINT)
                {
                    return null;
                }
                SlotManager stackFrameMap = getConfiguration().makeSlotManager();
                // One slot, named value, holds the accumulator's running value; the increment rule
                // reads it as supplied parameter 0 and adds 1.
                StructuredQName valueSlot = new StructuredQName("", "", "value");
                stackFrameMap.allocateSlotNumber(valueSlot);

                ArithmeticExpression incrementExp = new ArithmeticExpression(
                        new SuppliedParameterReference(0),
                        Token.PLUS,
                        Literal.makeLiteral(Int64Value.PLUS_ONE, ni));
                incrementExp.setCalculator(Calculator.INTEGER_INTEGER[0]);
                incrementExp.setRetainedStaticContext(ni.getRetainedStaticContext());
                ExpressionTool.allocateSlots(incrementExp, 1, stackFrameMap);

                AccumulatorRule incrementRule = new AccumulatorRule(incrementExp, stackFrameMap, false);

                Rule r1 = new Rule(count, incrementRule, 0, 0, 0, 0, 0);
                StructuredQName syntheticName = new StructuredQName(
                        "anon", NamespaceConstant.ANONYMOUS, "n" + ni.GetHashCode());

                SimpleMode rules = new SimpleMode(syntheticName);
                rules.addRule(count, r1);

                // With a from pattern, matching nodes reset the value to 0. Where from and count
                // may match the same node, an extra rule on their intersection sets the value to
                // 1, so such a node restarts the count and is counted itself.
                if (from != null)
                {
                    AccumulatorRule resetRule = new AccumulatorRule(
                            Literal.makeLiteral(Int64Value.ZERO, ni),
                            stackFrameMap, false);
                    Rule r0 = new Rule(from, resetRule, 1, 0, 1, 0, 0);
                    rules.addRule(from, r0);

                    if (th.relationship(count.getItemType(), from.getItemType()) != Affinity.DISJOINT)
                    {
                        // for rules that might match both types, increment, but let the higher-numbered
                        // increment action prevail over the lower-numbered reset action
                        Pattern intersect = new IntersectPattern(from, count);
                        AccumulatorRule incrementRule2 = new AccumulatorRule(
                                Literal.makeLiteral(Int64Value.PLUS_ONE, ni),
                                stackFrameMap, false);
                        Rule r2 = new Rule(intersect, incrementRule2, 2, 0, 2, 0, 0);
                        rules.addRule(intersect, r2);
                    }
                }
                rules.allocateAllPatternSlots();

                try
                {
                    rules.computeRankings(1);
                }
                catch (XPathException err)
                {
                    return null; // carry on without optimizing
                }

                // The accumulator starts at 0, holds one integer, applies to every document, and
                // is registered in the package's accumulator registry as a private component under
                // the synthetic name anon:n followed by the instruction's hash code.
                Accumulator accumulator = new Accumulator();
                accumulator.setType(SequenceType.SINGLE_INTEGER);
                accumulator.setPreDescentRules(rules);
                accumulator.setAccumulatorName(syntheticName);
                accumulator.setInitialValueExpression(Literal.makeLiteral(Int64Value.ZERO, ni));
                accumulator.setSlotManagerForInitialValueExpression(getConfiguration().makeSlotManager());
                accumulator.setUniversallyApplicable(true);

                StylesheetPackage ssp = (StylesheetPackage) ni.getPackageData();
                ssp.getAccumulatorRegistry().addAccumulator(accumulator);

                Component c = Component.makeComponent(
                        accumulator, Visibility.PRIVATE, VisibilityProvenance.DEFAULTED, ssp, ssp);

                accumulator.setDeclaringComponent(c);

                try
                {
                    SystemFunction afn = XSLT30FunctionSet.getInstance().makeFunction("accumulator-before", 1);
                    afn.setRetainedStaticContext(ni.getRetainedStaticContext());
                    Expression accumulatorCall =
                            afn.makeFunctionCall(new StringLiteral(syntheticName.getEQName()));

                    // The result is accumulator-before(name)[. gt 0], so a zero value yields the
                    // empty sequence.
                    Expression compare = new CompareToIntegerConstant(
                            new ContextItemExpression(), Token.FGT, 0);
                    Expression filterExpr = new FilterExpression(accumulatorCall, compare);

                    if (!(ni.getSelect() is ContextItemExpression))
                    {
                        filterExpr = new SlashExpression(ni.getSelect(), filterExpr);

                    }

                    ExpressionTool.copyLocationInfo(ni, filterExpr);

                    filterExpr.setRetainedStaticContext(ni.getRetainedStaticContext());
                    trace("Replaced xsl:number instruction by accumulator", filterExpr);
                    return filterExpr;
                }
                catch (XPathException e)
                {
                    // Building the accumulator-before call is not expected to fail; a failure
                    // surfaces as an AssertionError.
                    throw new AssertionError(e);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Check that a function with a declared streamability category satisfies the rules
        /// for that category.
        /// </summary>
        /// <param name="sourceFunction">the xsl:function declaration</param>
        /// <param name="compiledFunction">the compiled function</param>
        public override void assessFunctionStreamability(XSLFunction sourceFunction, UserFunction compiledFunction)
        {
            // Checks a function declared with a streamability category against the posture and
            // sweep of its body, analysed with no context item. Unclassified and deep-descent
            // functions skip all checks; every other category except absorbing first needs a first
            // argument of at most one item. Ascent needs a grounded or climbing result, filter and
            // shallow-descent a striding one, inspection a grounded one; ascent, filter and
            // inspection must be motionless, shallow-descent only not free-ranging. Each category
            // reports only its first failed rule.
            FunctionStreamability declared = compiledFunction.getDeclaredStreamability();
            if (declared == FunctionStreamability.UNCLASSIFIED)
            {
                return;
            }
            IList<string> reasons = new List<string>();
            PostureAndSweep ps = Streamability.getStreamability(
                    compiledFunction.getBody(), ContextItemStaticInfoEE.ABSENT, reasons);
            switch (declared.innerEnumValue)
            {
                case FunctionStreamability.InnerEnum.ABSORBING:
                    // Absorbing fails on a roaming posture or free-ranging sweep, with the
                    // analyser's reasons appended to the message; otherwise it still needs a
                    // grounded result.
                    if (ps.getPosture() == Posture.ROAMING || ps.getSweep() == Sweep.FREE_RANGING)
                    {
                        StringBuilder message = new StringBuilder(
                                "Function " + compiledFunction.getFunctionName().getDisplayName() + " is not streamable");
                        foreach (string reason in reasons)
                        {
                            message.append(". ").append(reason);
                        }
                        unstreamableFunction(sourceFunction, compiledFunction, message.ToString());
                        return;
                    }
                    if (ps.getPosture() != Posture.GROUNDED)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "A function with streamability=absorbing must return grounded items");
                    }
                    return;
                case FunctionStreamability.InnerEnum.ASCENT:
                    if (Cardinality.allowsMany(compiledFunction.getArgumentType(0).getCardinality()))
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "The first argument of a function with streamability=ascent must not accept a sequence of more than one item");
                        return;
                    }
                    if (ps.getPosture() != Posture.GROUNDED && ps.getPosture() != Posture.CLIMBING)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "A function with streamability=ascent must return either grounded items or nodes reachable via the ancestor-or-self axis");
                        return;
                    }
                    if (ps.getSweep() != Sweep.MOTIONLESS)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "A function with streamability=ascent must not consume the input stream");
                    }
                    return;
                case FunctionStreamability.InnerEnum.FILTER:
                    if (Cardinality.allowsMany(compiledFunction.getArgumentType(0).getCardinality()))
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "The first argument of a function with streamability=filter must not accept a sequence of more than one item");
                        return;
                    }
                    if (ps.getPosture() != Posture.STRIDING)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "A function with streamability=filter must return striding nodes");
                        return;
                    }
                    if (ps.getSweep() != Sweep.MOTIONLESS)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "A function with streamability=filter must not consume the input stream");
                    }
                    return;
                case FunctionStreamability.InnerEnum.INSPECTION:
                    if (Cardinality.allowsMany(compiledFunction.getArgumentType(0).getCardinality()))
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "The first argument of a function with streamability=inspection must not accept a sequence of more than one item");
                        return;
                    }
                    if (ps.getPosture() != Posture.GROUNDED)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "A function with streamability=inspection must not return streamed nodes");
                        return;
                    }
                    if (ps.getSweep() != Sweep.MOTIONLESS)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "A function with streamability=inspection must not consume the input stream");
                    }
                    return;
                case FunctionStreamability.InnerEnum.SHALLOW_DESCENT:
                    if (Cardinality.allowsMany(compiledFunction.getArgumentType(0).getCardinality()))
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "The first argument of a function with streamability=shallow-descent must not accept a sequence of more than one item");
                        return;
                    }
                    if (ps.getPosture() != Posture.STRIDING)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "A function with streamability=shallow-descent must be striding (that is, must return nodes reachable via the child or attribute axis)");
                        return;
                    }
                    if (ps.getSweep() == Sweep.FREE_RANGING)
                    {
                        unstreamableFunction(sourceFunction, compiledFunction,
                                "The function body is free-ranging");
                    }
                    return;
                case FunctionStreamability.InnerEnum.DEEP_DESCENT:
                    return;
                default:
                    return;
            }
        }

        private void unstreamableFunction(XSLFunction fn, UserFunction compiledFunction, string message)
        {
            // Under STREAMING_FALLBACK the problem is issued as an XTSE3430 warning, the
            // function's declared streamability is reset to unclassified and the compilation is
            // flagged to fall back to non-streaming; otherwise it is reported as an XTSE3430
            // compile error.
            if (config.getBooleanProperty(Feature<bool>.STREAMING_FALLBACK))
            {
                message += ". Falling back to unstreamed implementation";
                fn.compileWarning(message, "XTSE3430");
                compiledFunction.setDeclaredStreamability(FunctionStreamability.UNCLASSIFIED);
                fn.getCompilation().setFallbackToNonStreaming(true);
            }
            else
            {
                fn.compileError(message, "XTSE3430");
            }
        }

    }
}
