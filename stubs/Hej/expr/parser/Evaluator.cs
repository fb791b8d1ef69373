// Plain stand-in for the core engine's Evaluator class: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for a strategy for evaluating an expression (eagerly, as a closure ...).</summary>
    public abstract class Evaluator
    {
        public abstract Sequence evaluate(Expression expr, XPathContext context);

        /// <summary>Evaluates the expression at once and keeps the whole result.</summary>
        public sealed class EagerSequence : Evaluator
        {
            public static readonly EagerSequence INSTANCE = new EagerSequence();

            public override Sequence evaluate(Expression expr, XPathContext context)
            {
                return SequenceTool.toGroundedValue(expr.iterate(context));
            }
        }

        /// <summary>Makes a closure that is evaluated when first used and remembers its value.</summary>
        public sealed class MemoClosureEvaluator : Evaluator
        {
            public static readonly MemoClosureEvaluator INSTANCE = new MemoClosureEvaluator();

            public override Sequence evaluate(Expression expr, XPathContext context)
            {
                throw new NotSupportedException("Evaluator.MemoClosureEvaluator: needs the full engine, which this stand-in does not contain");
            }
        }

        /// <summary>Makes a closure for an expression whose value is a single item.</summary>
        public sealed class SingletonClosure : Evaluator
        {
            public static readonly SingletonClosure INSTANCE = new SingletonClosure();

            public override Sequence evaluate(Expression expr, XPathContext context)
            {
                throw new NotSupportedException("Evaluator.SingletonClosure: needs the full engine, which this stand-in does not contain");
            }
        }
    }
}
