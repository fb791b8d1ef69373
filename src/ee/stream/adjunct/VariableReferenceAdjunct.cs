/*
 * Computes the static posture and sweep of a variable reference from the kind of binding it refers
 * to, and supplies one fixed pattern for matching streamed nodes held in a variable. A let bound
 * to the context item takes that item's posture, unless a repeatedly evaluated operand lies
 * between the reference and the let, which makes it climbing and motionless. A local binding
 * becomes climbing when an enclosing pattern that sets current binds it and a repeated step lies
 * on the way up. A function parameter's result follows its function's declared streamability and
 * whether the parameter type allows many items. Other cases are grounded and motionless.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Cardinality = Saxon.Hej.value.Cardinality;


namespace Saxon.Eej.ee.stream.adjunct
{
    
    /// <summary>
    /// An adjunct for a variable reference which reports that the variable is streamable and motionless if
    /// its value is a <c>ContextItemExpression</c>.
    /// </summary>
    public class VariableReferenceAdjunct : CopyOfAdjunct
    {

        /// <summary>
        /// Method name retained for backwards compatibility, it actually returns a streaming pattern,
        /// used to detect streamed nodes appearing in a variable.
        /// </summary>
        /// <remarks>
        /// This is a very artificial conversion, so it's fortunate that this pattern works when matching
        /// a node.
        /// </remarks>
        /// <param name="config">Saxon Configuration</param>
        /// <returns>The streaming pattern <see cref="StreamingFunctionArgumentPattern"/></returns>
        /// <exception cref="XPathException">Should not throw</exception>
        public override Pattern toStreamingPattern(Configuration config)
        {
        		// Ignores config, so every reference handled here gets the same pattern whatever
        		// the variable.
        		return StreamingFunctionArgumentPattern.getInstance();
	        }

        /// <summary>
        /// Compute the static posture and sweep
        /// </summary>
        /// <param name="contextInfo">Information about the context item</param>
        /// <param name="reasons">If non-null, this is used to supply a list of reasons why
        /// a PostureAndSweep of FREE_RANGING is the result. Note that this implies that the expression
        /// is not streamable, but it may nevertheless be possible to stream some parts of it (other
        /// subexpressions). FREE_RANGING can be supplied as the reasons argument to obtain feedback</param>
        /// <returns>the posture and sweep</returns>
        public override PostureAndSweep computeStreamability(
                ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            // The cast throws InvalidCastException if the adjunct is attached to anything other
            // than a VariableReference.
            VariableReference exp = (VariableReference)getExpression();
            // Only local references are examined; all others go straight to the grounded result at
            // the end.
            if (exp is LocalVariableReference)
            {

                LocalBinding b = (LocalBinding)exp.getBinding();
                // A let whose value is just the context item expression makes the variable an
                // alias for the context item, so its streamability comes from that expression.
                if (b is LetExpression && ((LetExpression)b).getSequence() is ContextItemExpression)
                {
                    Expression compatibleExpression = ((LetExpression)b).getSequence();
                    PostureAndSweep a = Streamability.getPostureAndSweepIfKnown(compatibleExpression);
                    // With no recorded posture and sweep, or a grounded context item, the
                    // reference is grounded and motionless; for example let $x := . over a
                    // grounded context item gives GROUNDED/MOTIONLESS.
                    if (a == null || Streamability.getPosture(compatibleExpression) == Posture.GROUNDED)
                    {
                        return new PostureAndSweep(
                                Posture.GROUNDED, Sweep.MOTIONLESS);
                    }
                    else
                    {
                        // Walk up from the reference towards the let; if any step passes through
                        // an operand evaluated repeatedly, such as a predicate, the result is
                        // climbing and motionless instead of the context item's own posture.
                        Expression e2 = exp;
                        Expression parent;
                        while (e2 != b)
                        {
                            parent = e2.getParentExpression();
                            foreach (Operand o in parent.operands())
                            {
                                if (o.getChildExpression() == e2 && o.isEvaluatedRepeatedly())
                                {
                                    return new PostureAndSweep(
                                            Posture.CLIMBING, Sweep.MOTIONLESS);
                                }
                            }

                            // Move up one level; the loop ends once the let itself is reached.
                            e2 = parent;
                        }

                        // No repeated step was found, so the context item expression's posture and
                        // sweep are returned unchanged; this value is non-null because a was
                        // checked above.
                        return Streamability.getPostureAndSweepIfKnown(compatibleExpression);
                    }
                }

                if (b is LocalVariableBinding)
                {
                    Expression e3 = exp;
                    Expression parent = e3.getParentExpression();
                    // Becomes true at the first ancestor step whose operand is evaluated
                    // repeatedly, and stays true for all higher ancestors.
                    bool climb = false;
                    while (parent != null)
                    {
                        // Once climb is set, the operand scan is skipped for the rest of the walk.
                        if (!climb)
                        {
                            foreach (Operand o in parent.operands())
                            {
                                if (o.getChildExpression() == e3 && o.isEvaluatedRepeatedly())
                                {
                                    climb = true;
                                }
                            }
                        }

                        // Tested in the same iteration that may set climb, so the parent whose
                        // repeated operand set it can itself be the matching pattern; for example,
                        // a reference inside a predicate of a pattern that binds b gives
                        // CLIMBING/MOTIONLESS, while with no repeated step or no such pattern
                        // control falls through.
                        if (climb &&
                            parent is PatternThatSetsCurrent &&
                            ((PatternThatSetsCurrent)parent).getCurrentBinding() == b)
                        {
                            return new PostureAndSweep(
                                    Posture.CLIMBING, Sweep.MOTIONLESS);
                        }

                        // Advance one level; the walk stops after the root, whose parent is null.
                        e3 = parent;
                        parent = e3.getParentExpression();
                    }
                }

                // For a function parameter, the result depends on the declared streamability of
                // its function and the cardinality of the parameter's required type.
                if (b is UserFunctionParameter)
                {
                    UserFunctionParameter ufp = (UserFunctionParameter)b;
                    switch (ufp.getFunctionStreamability().innerEnumValue)
                    {
                        case FunctionStreamability.InnerEnum.ABSORBING:
                            // This variable is used in a streamable function which is declared with $var as item()*
                            //      or with $var as node()*. In this case, streaming cannot take place if this is
                            //      part of a higher-order expression
                            if (Cardinality.allowsMany(
                                    ufp.getRequiredType().getCardinality()))
                            {
                                // Scan every ancestor up to the root for an operand marked
                                // higher-order that contains this reference.
                                Expression e3 = exp;
                                Expression parent = e3.getParentExpression();
                                while (parent != null)
                                {
                                    foreach (Operand o in parent.operands())
                                    {
                                        if (o.getChildExpression() == e3 && o.isHigherOrder())
                                        {
                                            if (reasons != null)
                                            {
                                                reasons.Add("A reference to the streaming parameter $" +
                                                            exp.getDisplayName() +
                                                            " appears in a higher-order context (that is, it needs to be evaluated repeatedly)");
                                            }
                                            // This is the only parameter case that records a
                                            // reason, and only when the caller supplied a list.
                                            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                                        }
                                    }

                                    e3 = parent;
                                    parent = e3.getParentExpression();
                                }

                                // No higher-order ancestor was found, so the reference consumes
                                // the streamed sequence as it strides.
                                return new PostureAndSweep(
                                        Posture.STRIDING, Sweep.CONSUMING);
                            }
                            else
                            {
                                // A parameter limited to one item is striding and motionless.
                                return new PostureAndSweep(
                                        Posture.STRIDING, Sweep.MOTIONLESS);
                            }

                        // For ASCENT, FILTER, INSPECTION, SHALLOW_DESCENT and DEEP_DESCENT, a
                        // parameter type allowing more than one item makes the reference roaming
                        // and free-ranging without adding a reason.
                        case FunctionStreamability.InnerEnum.ASCENT:
                            if (Cardinality.allowsMany(
                                    ufp.getRequiredType().getCardinality()))
                            {
                                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                            }
                            else
                            {
                                // ASCENT is the only case where a single-item parameter is
                                // climbing rather than striding.
                                return new PostureAndSweep(
                                        Posture.CLIMBING, Sweep.MOTIONLESS);
                            }

                        // FILTER, INSPECTION, SHALLOW_DESCENT and DEEP_DESCENT all give striding
                        // and motionless for a single-item parameter.
                        case FunctionStreamability.InnerEnum.FILTER:
                            if (Cardinality.allowsMany(
                                    ufp.getRequiredType().getCardinality()))
                            {
                                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                            }
                            else
                            {
                                return new PostureAndSweep(
                                        Posture.STRIDING, Sweep.MOTIONLESS);
                            }

                        case FunctionStreamability.InnerEnum.INSPECTION:
                            if (Cardinality.allowsMany(
                                    ufp.getRequiredType().getCardinality()))
                            {
                                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                            }
                            else
                            {
                                return new PostureAndSweep(
                                        Posture.STRIDING, Sweep.MOTIONLESS);
                            }

                        case FunctionStreamability.InnerEnum.SHALLOW_DESCENT:
                            if (Cardinality.allowsMany(
                                    ufp.getRequiredType().getCardinality()))
                            {
                                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                            }
                            else
                            {
                                return new PostureAndSweep(
                                        Posture.STRIDING, Sweep.MOTIONLESS);
                            }

                        case FunctionStreamability.InnerEnum.DEEP_DESCENT:
                            if (Cardinality.allowsMany(ufp.getRequiredType().getCardinality()))
                            {
                                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                            }
                            else
                            {
                                return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
                            }

                    }
                }
            }


            // Reached by non-local references, lets not bound to the context item, local bindings
            // with no matching pattern above them, and parameters whose function streamability
            // matches no case above, such as UNCLASSIFIED.
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
        }
    }
}
