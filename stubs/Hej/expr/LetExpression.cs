// Plain stand-in for the core engine's LetExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a let expression: an Assignation plus the evaluation choices that the
    /// optimizer makes for the bound value.</summary>
    public class LetExpression : Assignation
    {
        private Evaluator evaluator;
        private bool needsEagerEvaluation;
        private bool needsLazyEvaluation;

        public void setEvaluator(Evaluator evaluator)
        {
            this.evaluator = evaluator;
        }

        public void setNeedsEagerEvaluation(bool req)
        {
            needsEagerEvaluation = req;
        }

        public void setNeedsLazyEvaluation(bool req)
        {
            needsLazyEvaluation = req;
        }

        public bool isNeedsLazyEvaluation()
        {
            return needsLazyEvaluation;
        }

        /// <summary>Evaluates the bound value, with the chosen evaluator (eagerly if none was chosen).</summary>
        public Sequence eval(XPathContext context)
        {
            return (evaluator ?? Evaluator.EagerSequence.INSTANCE).evaluate(getSequence(), context);
        }

        /// <summary>Rebuilds the list of references to this variable: the stand-in keeps no such list.</summary>
        public void rebuildReferenceList(bool force)
        {
        }

        public override string getExpressionName()
        {
            return "let";
        }
    }
}
