using Saxon.Eej.ee.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// Context-item information that adds a streaming posture, the enclosing component, strictness
    /// of streamability rules and the accumulator phase.
    /// </summary>
    public class ContextItemStaticInfoEE : ContextItemStaticInfo
    {

        /// <summary>
        /// DEFAULT allows any item type and ABSENT uses ErrorType. Both are possibly undefined with
        /// a striding posture, and both are shared single instances.
        /// </summary>
        public static readonly ContextItemStaticInfoEE DEFAULT =
               new ContextItemStaticInfoEE(AnyItemType.getInstance(), true, Posture.STRIDING);

        public static readonly ContextItemStaticInfoEE ABSENT =
               new ContextItemStaticInfoEE(ErrorType.getInstance(), true, Posture.STRIDING);

        // Normally, the context posture is deduced from the parent expression in the tree (if it exists),
        // but this can be overridden by explicitly setting a posture.

        private Posture explicitPosture = Posture.UNSPECIFIED;

        private bool strictStreamabilityRules;

        private AccumulatorFn.Phase accumulatorPhase = AccumulatorFn.Phase.UNSPECIFIED;

        /**
        * The component within which the current expression is found (of null if there is no component,
        * for example in the case of a standalone XPath expression)
        */
        private Actor container;

        public ContextItemStaticInfoEE(ItemType itemType, bool maybeUndefined) : base(itemType, maybeUndefined)
        {
        }

        public ContextItemStaticInfoEE(ItemType itemType, bool maybeUndefined, Posture contextItemPosture)
               : base(itemType, maybeUndefined)
        {

            explicitPosture = contextItemPosture;
        }


        public override void setContextPostureStriding()
        {
            explicitPosture = Posture.STRIDING;
        }

        public override void setContextPostureGrounded()
        {
            explicitPosture = Posture.GROUNDED;
        }

        /**
        * Get the component in which the current expression appears, that is, the nearest enclosing
        * attribute set, function, or template. Returns null if the current expression is outside a
        * component, for example if it appears in a global variable
        * @return the component containing the expression represented by this context item information
        */

        public Actor getContainer()
        {
            return container;
        }

        /**
        * Set the component in which the current expression appears, that is, the nearest enclosing
        * attribute set, function, or template. Set to null if the current expression is outside a
        * component, for example if it appears in a global variable
        * @param container the component containing the expression represented by this context item information
        */

        public void setContainer(Actor container)
        {
            this.container = container;
        }

        public Posture getContextItemPosture()
        {
            // An explicit posture always wins. Otherwise the posture comes from the expression
            // that sets the context, and then from the component type.
            if (explicitPosture == Posture.UNSPECIFIED)
            {
                Expression setter = getContextSettingExpression();
                if (setter != null)
                {
                    return Streamability.getPosture(setter);
                }
                // no context defined, return the default for the type of component
                Actor container = getContainer();
                // Only an attribute set declared streamable defaults to striding; every other case
                // without a context setter is roaming.
                if (container is AttributeSet)
                {
                    bool isStreamable = ((AttributeSet)container).isDeclaredStreamable();
                    if (!isStreamable)
                    {
                        return Posture.ROAMING;  // that is, not actually a defect
                    }
                    // else we might be doing streamability analysis, and it wouldn't do any harm
                    // to default to POSTURE_STRIDING
                    return Posture.STRIDING;
                }
                return Posture.ROAMING;

            }
            else
            {
                return explicitPosture;
            }
        }

        /**
        * Determine whether to use strict or lax rules for evaluating streamability of an expression.
        *
        * @return true if strict rules are to be used
        */

        public override bool isStrictStreamabilityRules()
        {
            return strictStreamabilityRules;
        }

        /**
        * Say that the rules for evaluating streamability of an expression should be strict or lax.
        * These rules control the paths that are considered grounded. With strict rules, the absence
        * of a streamability declaration for a component means it is not streamable; with lax rules
        * it means that the component is not streamed. Streamed code is less efficient because it
        * needs to make multiple passes over the input document.
        *
        * @param strictStreamabilityRules true if strict rules are to be used
        */

        public void setStrictStreamabilityRules(bool strictStreamabilityRules)
        {
            this.strictStreamabilityRules = strictStreamabilityRules;
        }

        /**
        * Set the accumulator phase (BEFORE, AFTER, or INITIAL)
        * @param phase the constant identifying which phase of the accumulator is being referenced
        */

        public void setAccumulatorPhase(AccumulatorFn.Phase phase)
        {
            accumulatorPhase = phase;
        }

        /**
        * Get the accumulator phase (BEFORE, AFTER, or INITIAL)
        * @return the phase of the accumulator in which the expression is used
        */

        public AccumulatorFn.Phase getAccumulatorPhase()
        {
            return accumulatorPhase;
        }
    }

}
