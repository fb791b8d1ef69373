// Plain stand-in for the core engine's Accumulator class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.accum
{
    /// <summary>Stand-in for an xsl:accumulator: its name, type, initial value and the rule sets
    /// applied before and after the descendants of each node.</summary>
    public class Accumulator : Actor
    {
        private StructuredQName accumulatorName;
        private SequenceType type;
        private Expression initialValueExpression;
        private SlotManager slotManagerForInitialValueExpression;
        private SimpleMode preDescentRules;
        private SimpleMode postDescentRules;
        private bool declaredStreamable;
        private bool universallyApplicable;
        private bool tracing;

        public override SymbolicName getSymbolicName()
        {
            return new SymbolicName(StandardNames.XSL_ACCUMULATOR, accumulatorName);
        }

        public override StructuredQName getObjectName()
        {
            return accumulatorName;
        }

        public StructuredQName getAccumulatorName()
        {
            return accumulatorName;
        }

        public void setAccumulatorName(StructuredQName name)
        {
            accumulatorName = name;
        }

        public void setType(SequenceType type)
        {
            this.type = type;
        }

        public Expression getInitialValueExpression()
        {
            return initialValueExpression;
        }

        public void setInitialValueExpression(Expression exp)
        {
            initialValueExpression = exp;
        }

        public SlotManager getSlotManagerForInitialValueExpression()
        {
            return slotManagerForInitialValueExpression;
        }

        public void setSlotManagerForInitialValueExpression(SlotManager map)
        {
            slotManagerForInitialValueExpression = map;
        }

        public SimpleMode getPreDescentRules()
        {
            return preDescentRules;
        }

        public void setPreDescentRules(SimpleMode rules)
        {
            preDescentRules = rules;
        }

        public SimpleMode getPostDescentRules()
        {
            return postDescentRules;
        }

        public bool isDeclaredStreamable()
        {
            return declaredStreamable;
        }

        public void setDeclaredStreamable(bool streamable)
        {
            declaredStreamable = streamable;
        }

        public void setUniversallyApplicable(bool universal)
        {
            universallyApplicable = universal;
        }

        /// <summary>
        /// Nothing in this stub sets tracing, so this always returns false. In the engine the flag
        /// can be switched on.
        /// </summary>
        public bool isTracing()
        {
            return tracing;
        }

        public void export(ExpressionPresenter presenter, IDictionary<Component, int> componentIdMap)
        {
            // Always throws in this stub. In the engine, export writes the accumulator's
            // definition to the presenter.
            throw new NotSupportedException("Accumulator.export: needs the full engine, which this stand-in does not contain");
        }
    }
}
