using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using System;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// Static helpers that compute, cache and combine posture and sweep values to decide whether an
    /// expression can be evaluated in one forward pass.
    /// </summary>
    public class Streamability
    {
        /// <summary>
        /// Returns the first operand that consumes the streamed input, or null. Null is also
        /// returned as soon as an operand is met whose streamability has not been cached yet.
        /// </summary>
        public static Operand getConsumingOperand(Expression exp)
        {
            foreach (Operand o in exp.operands())
            {
                PostureAndSweep argPosture = getPostureAndSweepIfKnown(o.getChildExpression());
                if (argPosture == null)
                {
                    return null;
                }
                if (argPosture.getSweep() == Sweep.CONSUMING)
                {
                    return o;
                }
                // A transmission operand that is not grounded passes streamed nodes on to its
                // consumer.
                if (o.getUsage() == OperandUsage.TRANSMISSION && argPosture.getPosture() != Posture.GROUNDED)
                {
                    return o;
                }
                // Absorbing a striding or crawling operand reads the subtrees of those nodes.
                if (o.getUsage() == OperandUsage.ABSORPTION && isIncrementalPosture(argPosture.getPosture()))
                {
                    return o;
                }
            }
            return null;
        }

        /**
         * Rewrite a quantified expression (some/every outside streamable code) as a
         * corresponding for expression
         *
         * @param quant the quantified expression e.g. "some $x in //book satisfies <condition-on-$x>
         * @return the rewritten expression in this case
         *         "exists(//book[<condition-on-.>])" or null if it cannot be rewritten
         */

        public static Expression rewriteQuantifiedExpressionAsFilterExpression(QuantifiedExpression quant)
        {
            Expression sequence = quant.getSequence();
            // The action is copied so that replacing variable references does not alter the
            // original quantified expression.
            Expression condition = quant.getAction().copy(new RebindingMap());
            RetainedStaticContext rsc = quant.getRetainedStaticContext();
            // The result is null when the variable is used under a different focus, because "."
            // would then denote another item.
            condition = Streamability.replaceVariableReferenceByDot(condition, quant);
            if (condition != null)
            {
                if (quant.getOperator() == Token.SOME)
                {
                    // For example, "some" becomes exists(seq[boolean(cond)]), while "every"
                    // becomes empty(seq[not(cond)]).
                    Expression booleanCondition = SystemFunction.makeCall("boolean", rsc, new Expression[] { condition });
                    FilterExpression predicate = new FilterExpression(sequence, booleanCondition);
                    Expression exists = SystemFunction.makeCall("exists", rsc, new Expression[] { predicate });
                    return exists;
                }
                else
                {
                    Expression notCondition = SystemFunction.makeCall("not", rsc, new Expression[] { condition });
                    FilterExpression predicate = new FilterExpression(sequence, notCondition);
                    Expression empty = SystemFunction.makeCall("empty", rsc, new Expression[] { predicate });
                    return empty;
                }
            }
            else
            {
                return null;
            }
        }

        /**
         * Rewrite a for expression containing streamed tests as a mapping expression e.g.
         * <code>//book/for $x in (./author) return $x/item</code> into `//book/(author)/item`
         *
         * @param forEx the expression to be rewritten
         * @return the rewritten expression in this case `//book/(author)/item` or null if rewriting is not possible
         */

        public static Expression rewriteForExpressionAsMappingExpression(ForExpression forEx)
        {
            Expression sequence = forEx.getSequence();
            Expression action = forEx.getAction().copy(new RebindingMap());
            action = replaceVariableReferenceByDot(action, forEx);
            if (action != null)
            {
                return new ForEach(sequence, action);
            }
            return null;
        }

        /**
         * Ad-hoc method to rewrite an expression replacing references to a variable
         * declared by a given binding by "." (a ContextItemExpression). We allow references
         * that are protected from atomization (for example, in a function call such as "id").
         *
         * @param test    the expression in which replacements are to be performed
         * @param binding the variable whose name is being replaced by "."
         * @return the rewritten expression or null if it cannot be rewritten
         */

        private static Expression replaceVariableReferenceByDot(Expression test, Binding binding)
        {
            foreach (Operand o in test.operands())
            {
                // Inside an operand with a different focus, "." would not denote the bound item,
                // so rewriting is refused.
                if (!o.hasSameFocus() && ExpressionTool.dependsOnVariable(o.getChildExpression(), new Binding[] { binding }))
                {
                    return null;
                }
                else if (o.getChildExpression() is LocalVariableReference && ((LocalVariableReference)o.getChildExpression()).getBinding() == binding)
                {
                    // The replacement is made in place on the tree passed in, so callers pass a
                    // copy.
                    o.setChildExpression(new ContextItemExpression());
                }
                else
                {
                    if (replaceVariableReferenceByDot(o.getChildExpression(), binding) == null)
                    {
                        return null;
                    }
                }
            }
            return test;
        }

        /**
         * General rules for combining streamability, for any expression that has two or more operands. The rules
         * combine in a fairly obvious way to produce a single .
         *
         * @param target    the expression whose operands are being supplied
         * @param operands  list of operands of the target expression
         * @param contextInfo contextInfo describes the static type of the context item, the kind of expression
         *                  (pattern, etc), and whether the effective version is 1.0
         * @param reasons   If supplied, this is used to return reasons why the expression is roaming or free-ranging.
         * @return the PostureAndSweep (combined posture and sweep) of the expression
         */

        public static PostureAndSweep generalStreamabilityRules(Expression target, IEnumerable<Operand> operands, Saxon.Eej.ee.trans.ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {

            // Backwards-compatible code is rejected outright, before any operand is examined.
            if (target.getRetainedStaticContext().isBackwardsCompatibility())
            {
                reasons?.Add("Instructions with effective version='1.0' are not streamable");
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            Operand consumer = null;
            PostureAndSweep consumingArg = null;
            Sweep combinedConditionalSweep = Sweep.MOTIONLESS;
            ISet<Posture> combinedConditionalPosture = new HashSet<Posture>();
            Saxon.Eej.ee.trans.ContextItemStaticInfoEE newContext = null;
            // The first pass builds the context used by operands evaluated under a new focus. If
            // several operands set a focus, the last one wins.
            foreach (Operand operand in operands)
            {
                if (operand.setsNewFocus())
                {
                    Streamability.getStreamability(operand.getChildExpression(), contextInfo, reasons);
                    newContext = (Saxon.Eej.ee.trans.ContextItemStaticInfoEE)target.getConfiguration().makeContextItemStaticInfo(Streamability.getItemType(operand.getChildExpression(), contextInfo), false);
                    newContext.setContextSettingExpression(operand.getChildExpression());
                }
            }
            bool found = false;
            foreach (Operand operand in operands)
            {
                Expression child = operand.getChildExpression();
                found = true;
                OperandUsage opUsage = operand.getUsage();
                Saxon.Eej.ee.trans.ContextItemStaticInfoEE childInfo;
                if (operand.hasSameFocus())
                {
                    childInfo = contextInfo;
                }
                else if (operand.hasSpecialFocusRules())
                {
                    childInfo = Streamability.getCustomStaticInfo(operand);
                }
                else
                {
                    childInfo = newContext;
                }
                PostureAndSweep childInfoPostureAndSweep = Streamability.getStreamability(child, childInfo, reasons);
                Posture childInfoPosture = childInfoPostureAndSweep.getPosture();
                Sweep childInfoSweep = childInfoPostureAndSweep.getSweep();

                // A roaming posture always makes the operand free-ranging.
                if (childInfoSweep == Sweep.FREE_RANGING || childInfoPosture == Posture.ROAMING)
                {
                    childInfoSweep = Sweep.FREE_RANGING;
                }
                else if (childInfoPosture != Posture.GROUNDED)
                {
                    Saxon.Hej.type.ItemType childType = Streamability.getItemType(child, childInfo);
                    if (opUsage == OperandUsage.ABSORPTION && !childType.getUType().overlaps(UType.DOCUMENT.union(UType.ELEMENT)))
                    {
                        opUsage = OperandUsage.INSPECTION; // downgrade absorption to inspection for atomic values
                    }
                    // Navigation usage allows upward and lateral moves, which a forward pass
                    // cannot provide.
                    if (opUsage == OperandUsage.NAVIGATION)
                    {
                        // streamed nodes are selected in a context allowing upward and lateral motion
                        if (reasons != null)
                        {
                            reasons.Add(Streamability.describeOperand(target, operand) +
                                    " selects streamed nodes in a context that allows arbitrary navigation (line " +
                                    operand.getChildExpression().getLocation().getLineNumber() + ")");
                        }
                        childInfoSweep = Sweep.FREE_RANGING;
                    }
                    else if (opUsage == OperandUsage.ABSORPTION)
                    {
                        // A climbing node has ancestors but no readable subtree, so its string or
                        // typed value cannot be read in a single pass.
                        if (childInfoPosture == Posture.CLIMBING)
                        {
                            if (reasons != null)
                            {
                                reasons.Add(Streamability.describeOperand(target, operand) +
                                        " reads the string value or typed value of a node in climbing posture (line " +
                                        operand.getChildExpression().getLocation().getLineNumber() + ")");
                            }
                            childInfoSweep = Sweep.FREE_RANGING;
                        }
                        else if (childInfoPosture == Posture.CRAWLING)
                        {
                            // reading the string value or typed value of a node in crawling posture consumes it fully
                            childInfoSweep = Sweep.CONSUMING;
                        }
                        else if (childInfoPosture == Posture.STRIDING)
                        {
                            childInfoSweep = Sweep.CONSUMING;
                        }
                    }
                }
                if (childInfoSweep == Sweep.FREE_RANGING)
                {
                    return new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
                }

                // At most one operand may consume or transmit streamed nodes. A second one makes
                // the whole expression roaming and free-ranging.
                if (childInfoSweep == Sweep.CONSUMING || opUsage == OperandUsage.TRANSMISSION && childInfoPosture != Posture.GROUNDED)
                {
                    if (consumer != null)
                    {
                        if (reasons != null)
                        {
                            Expression e1 = consumer.getChildExpression();
                            Expression e2 = operand.getChildExpression();
                            int line1 = e1.getLocation().getLineNumber();
                            int line2 = e2.getLocation().getLineNumber();
                            string expr1;
                            if (line1 == line2)
                            {
                                expr1 = "{" + e1.toShortString() + "} and {" + e2.toShortString() + "}, both on line " + line1;
                            }
                            else
                            {
                                expr1 = "{" + e1.toShortString() + "} on line " + line1 +
                                        ", and {" + e2.toShortString() + "} on line " + line2;
                            }
                            if (childInfoSweep == Sweep.CONSUMING && Streamability.getSweep(consumer.getChildExpression()) == Sweep.CONSUMING)
                            {
                                reasons.Add("There is more than one consuming operand: " + expr1);
                            }
                            else
                            {
                                reasons.Add("There is more than one potentially consuming operand: " + expr1);
                            }
                        }
                        return new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
                    }
                    // Only one branch of a choice group runs, so several branches may each
                    // consume. Their sweeps and postures are merged instead.
                    if (operand.isInChoiceGroup())
                    {
                        combinedConditionalSweep = Streamability.wider(combinedConditionalSweep, childInfoSweep);
                        combinedConditionalPosture.Add(childInfoPosture);
                    }
                    else
                    {
                        // A consuming operand outside the choice group that follows a consuming
                        // branch is not allowed.
                        if (combinedConditionalPosture.Count != 0)
                        {
                            if (reasons != null)
                            {
                                reasons.Add("There is a consuming operand in a test condition (line " + operand.getChildExpression().getLocation().getLineNumber() +
                                        "), and another in a previous conditional branch");
                            }
                            return new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
                        }

                        consumer = operand;
                        consumingArg = childInfoPostureAndSweep;
                    }
                }
            }
            // An expression with no operands is grounded and motionless.
            if (!found)
            {
                return new PostureAndSweep(Posture.GROUNDED, Sweep.MOTIONLESS);
            }

            if (combinedConditionalPosture.Count != 0)
            {
                return new PostureAndSweep(Streamability.combinedPosture(combinedConditionalPosture), combinedConditionalSweep);
            }
            if (consumer != null)
            {
                // A consuming operand evaluated more than once would need the stream to be read
                // more than once.
                if (consumer.isEvaluatedRepeatedly())
                {
                    if (reasons != null)
                    {
                        reasons.Add("A consuming operand is evaluated repeatedly");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }

                OperandUsage opUsage = consumer.getUsage();
                // Absorption and inspection yield values rather than streamed nodes, so the result
                // is grounded even though the input is consumed.
                if (opUsage == OperandUsage.ABSORPTION || opUsage == OperandUsage.INSPECTION)
                {
                    return new PostureAndSweep(Posture.GROUNDED, Sweep.CONSUMING);
                }
                return consumingArg;
            }
            return new PostureAndSweep(Posture.GROUNDED, Sweep.MOTIONLESS);
        }

        private static Saxon.Hej.type.ItemType getItemType(Expression exp, ContextItemStaticInfo info)
        {
            // Strict rules use the static type inferred from the context item's type, not the
            // expression's own item type.
            if (info.isStrictStreamabilityRules())
            {
                return exp.getStaticUType(info.getItemType().getUType()).toItemType();
            }
            return exp.getItemType();
        }

        /**
         * Allow the streamability analysis to use its own context information for the operands of certain expressions
         *
         * @param o the operand
         * @return the custom static info, or null to indicate that the operand should take the values of the parent
         */

        private static Saxon.Eej.ee.trans.ContextItemStaticInfoEE getCustomStaticInfo(Operand o)
        {
            Expression parent = o.getParentExpression();
            if (parent is SortKeyDefinition)
            {
                Saxon.Eej.ee.trans.ContextItemStaticInfoEE info = new Saxon.Eej.ee.trans.ContextItemStaticInfoEE(parent.getItemType(), false);
                info.setContextPostureGrounded();
                return info;
            }
            else if (parent is SourceDocument)
            {
                Saxon.Eej.ee.trans.ContextItemStaticInfoEE info = new Saxon.Eej.ee.trans.ContextItemStaticInfoEE(NodeKindTest.DOCUMENT, false);
                info.setContextPostureGrounded();
                return info;
            }
            else
            {
                return null;
            }
        }

        private static string describeOperand(Expression target, Operand o)
        {
            // Variables whose names start with "current" are reported to the user as the current()
            // function.
            if (o.getChildExpression() is ContextItemExpression && target is LetExpression && ((LetExpression)target).getVariableQName().getLocalPart().StartsWith("current"))
            {
                return "The current() function";
            }
            return "Operand {" + o.getChildExpression().toShortString() + "} of {" + target.toShortString() + "}";
        }

        /**
         * Ask whether a node kind is childless
         *
         * @param type the item type to be tested
         * @return true if the item type is childless, that is, it is a node type that cannot have child nodes
         */

        public static bool isChildlessNodeKind(ItemType type)
        {
            // Only node tests qualify. Atomic or mixed types are never reported as childless.
            return type is NodeTest && !type.getUType().overlaps(UType.PARENT_NODE_KINDS);
        }

        /**
         * Convert a streamable expression to a pattern
         *
         * @param expr   abstract expression representing a streamable path expression
         * @param config the Saxon configuration
         * @return the corresponding pattern
         * @throws net.sf.saxon.trans.XPathException if conversion is not possible
         */

        public static Pattern toStreamingPattern(Expression expr, Saxon.Hej.Configuration config)
        {
            // Instructions are never converted, and null means no pattern.
            if (expr is Instruction)
            {
                return null;
            }
            Pattern pat = Saxon.Eej.ee.stream.adjunct.StreamingAdjunct.makeStreamingAdjunct(config, expr).toStreamingPattern(config);
            if (pat != null)
            {
                // Errors while matching this pattern are not treated as recoverable.
                pat.setRecoverable(false);
            }
            return pat;
        }

        /**
         * Get the posture and sweep of an expression, computing them if they are not already
         * known and caching the result on the expression.
         *
         * @param exp     the expression for which streamability is required
         * @param contextInfo the static properties of the context item
         * @param reasons list used to return reasons why the expression is not streamable
         * @return the PostureAndSweep properties of the expression
         */

        public static PostureAndSweep getStreamability(Expression exp, Saxon.Eej.ee.trans.ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            // The result is cached under "P+S" on the expression. Later calls return the cached
            // value whatever contextInfo or reasons they pass.
            PostureAndSweep p = (PostureAndSweep)exp.getExtraProperty("P+S");
            if (p == null)
            {
                if (exp is Pattern)
                {
                    // A pattern is acceptable when the context is grounded or when matching it
                    // needs no movement in the stream.
                    if (contextInfo.getContextItemPosture() == Posture.GROUNDED ||
                            ((Pattern)exp).isMotionless())
                    {
                        p = PostureAndSweep.GROUNDED_AND_MOTIONLESS;
                    }
                    else
                    {
                        if (reasons != null)
                        {
                            reasons.Add("The pattern " + exp.toShortString() + " is not motionless");
                        }
                        p = PostureAndSweep.ROAMING_AND_FREE_RANGING;
                    }
                }
                else if (exp.isCallOn(typeof(AccumulatorFn.AccumulatorAfter)))
                {
                    Sweep sweep = Streamability.computeAccumulatorAfterSweep((SystemFunctionCall)exp, contextInfo, reasons);
                    p = new PostureAndSweep(Posture.GROUNDED, sweep);
                }
                else
                {
                    p = Saxon.Eej.ee.stream.adjunct.StreamingAdjunct.makeStreamingAdjunct(exp.getConfiguration(), exp).computeStreamability(contextInfo, reasons);
                }
                exp.setExtraProperty("P+S", p);
            }
            return p;
        }

        public static Posture getPosture(Expression exp)
        {
            PostureAndSweep streamability = getPostureAndSweepIfKnown(exp);
            if (streamability != null)
            {
                return streamability.getPosture();
            }

            if (isCompiledExpression(exp))
            {
                return getPosture(exp.getInterpretedExpression());
            }

            throw new IllegalStateException("getPosture() called when streamability has not yet been computed");
        }

        private static bool isCompiledExpression(Expression exp)
        {
            return false;
        }

        public static Sweep getSweep(Expression exp)
        {
            PostureAndSweep streamability = getPostureAndSweepIfKnown(exp);
            if (streamability != null)
            {
                return streamability.getSweep();
            }
            if (isCompiledExpression(exp))
            {
                return getSweep(exp.getInterpretedExpression());
            }

            throw new IllegalStateException(
                    exp.GetType().Name + ".getSweep() called when streamability has not yet been computed");
        }

        public static PostureAndSweep getPostureAndSweepIfKnown(Expression exp)
        {
            return (PostureAndSweep)exp.getExtraProperty("P+S");
        }

        public static void setPostureAndSweep(Expression exp, PostureAndSweep ps)
        {
            exp.setExtraProperty("P+S", ps);
        }

        // Method factored out because it's called in two places.
        public static Sweep computeAccumulatorAfterSweep(SystemFunctionCall call, Saxon.Eej.ee.trans.ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {

            bool strict = contextInfo.isStrictStreamabilityRules();
            // The first argument must be motionless, or the call is rejected.
            Sweep arg0Sweep = getStreamability(call.getArg(0), contextInfo, reasons).getSweep();
            if (arg0Sweep != Sweep.MOTIONLESS)
            {
                reasons?.Add("First argument of accumulator-after() is " + arg0Sweep);
                return Sweep.FREE_RANGING;
            }
            if (contextInfo.getContextItemPosture() == Posture.GROUNDED)
            {
                return Sweep.MOTIONLESS;
            }
            // When the context item kind can have no children, the call is treated as motionless.
            if (contextInfo.getItemType().getUType().intersection(UType.PARENT_NODE_KINDS).Equals(UType.VOID))
            {
                return Sweep.MOTIONLESS;
            }
            AccumulatorFn.Phase phase = contextInfo.getAccumulatorPhase();
            // In the BEFORE phase the after-value is not yet available, so the call is
            // free-ranging.
            if (phase == AccumulatorFn.Phase.BEFORE)
            {
                return Sweep.FREE_RANGING;
            }
            if (phase == AccumulatorFn.Phase.AFTER)
            {
                return Sweep.MOTIONLESS;
            }
            // If the focus-setting construct is an instruction rather than a pattern, and the
            // accumulator-after() call is within a single nested expression evaluation, then the
            // existence of a previous consuming expression ensures that the call is motionless.

            Expression fsContainer = ExpressionTool.getFocusSettingContainer(call);
            if (fsContainer != null)
            {
                Expression i = call.getParentExpression();
                // Finds the nearest enclosing instruction, so its focus can be compared with that
                // of the call.
                while (i != null && !(i is Instruction))
                {
                    i = i.getParentExpression();
                }

                if (i != null && fsContainer != ExpressionTool.getFocusSettingContainer(i))
                {
                    reasons?.Add("Call on accumulator-after() has different focus from containing instruction");
                    return Sweep.FREE_RANGING;
                }
            }

            Expression p = call;
            bool foundConsumer = false;
            while (p != null)
            {
                Expression parent = p.getParentExpression();
                // Under strict rules only instruction boundaries are searched for an earlier
                // consumer. Otherwise every ancestor is searched.
                if (p.isInstruction() || !strict)
                {
                    if (parent != null)
                    {
                        foreach (Operand o in parent.operands())
                        {
                            // Only operands that come before this one in the parent's order count
                            // as preceding consumers.
                            if (o.getChildExpression() == p)
                            {
                                break;
                            }
                            if (getStreamability(o.getChildExpression(), contextInfo, reasons).getSweep() == Sweep.CONSUMING)
                            {
                                foundConsumer = true;
                                break;
                            }
                        }
                    }
                    if (foundConsumer)
                    {
                        break;
                    }
                }
                p = parent;
            }
            // With no earlier consumer, the call itself must read ahead to the end of the node.
            if (!foundConsumer)
            {
                reasons?.Add("A call to accumulator-after() is consuming when there are no preceding consuming instructions");
                return Sweep.CONSUMING;
            }
            return Sweep.MOTIONLESS;
        }

        /**
         * Return the wider of two sweep values, returning the other argument if one is FREE_RANGING, otherwise the first argument,
         * provided it is CONSUMING, otherwise the second argument (either GROUNDED or TRAVERSING)
         *
         * @param a the first operand
         * @param b the second operand
         * @return the result of combining the two operands
         */

        public static Sweep wider(Sweep a, Sweep b)
        {
            // The ordering is MOTIONLESS < CONSUMING < FREE_RANGING. Any other sweep value throws.
            switch (a)
            {
                case Sweep.FREE_RANGING:
                    return a;
                case Sweep.CONSUMING:
                    return b == Sweep.FREE_RANGING ? b : a;
                case Sweep.MOTIONLESS:
                    return b;
                default:
                    throw new IllegalArgumentException();
            }
        }

        /**
         * Ask whether a given posture allows upwards and lateral motion outside the node's subtree
         *
         * @param posture the given posture
         * @return true if the posture allows upwards and lateral motion
         */

        public static bool isIncrementalPosture(Posture posture)
        {
            return posture == Posture.STRIDING || posture == Posture.CRAWLING;
        }

        /**
         * Compute the union for a set of postures. This is a non-trivial computation, as not every (left, right) combination
         * necessarily has a well-defined result. In cases where the result is not well-defined, Roaming is returned
         *
         * @param postures the set containing the postures of the several components
         * @return the posture of the whole, based on the postures of the parts
         */

        public static Posture combinedPosture(ISet<Posture> postures)
        {
            // Examples: {GROUNDED, CLIMBING} gives CLIMBING, {STRIDING, CRAWLING} gives CRAWLING,
            // and {CLIMBING, STRIDING} gives ROAMING.
            if (postures.Contains(Posture.ROAMING))
            {
                return Posture.ROAMING;
            }
            if (postures.Count == 0)
            {
                return Posture.GROUNDED;
            }
            if (postures.Contains(Posture.GROUNDED) && postures.Count == 1)
            {
                return Posture.GROUNDED;
            }
            if (postures.Contains(Posture.CLIMBING))
            {
                if (postures.Count == 1)
                {
                    return Posture.CLIMBING;
                }
                if (postures.Count == 2 && postures.Contains(Posture.GROUNDED))
                {
                    return Posture.CLIMBING;
                }
            }
            if (postures.Contains(Posture.STRIDING))
            {
                if (postures.Count == 1)
                {
                    return Posture.STRIDING;
                }
                if (postures.Count == 2 && postures.Contains(Posture.GROUNDED))
                {
                    return Posture.STRIDING;
                }
            }
            if (postures.Contains(Posture.CRAWLING) && !postures.Contains(Posture.CLIMBING))
            {
                return Posture.CRAWLING;
            }
            // no rule found for this combination
            return Posture.ROAMING;
        }
    }
}
