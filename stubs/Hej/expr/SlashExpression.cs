// Plain stand-in for the core engine's SlashExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a path expression E1/E2: it keeps the start and the step.</summary>
    public class SlashExpression : BinaryExpression
    {
        private bool doNotIndex;

        public SlashExpression(Expression start, Expression step) : base(start, Token.SLASH, step)
        {
        }

        protected override OperandRole getOperandRole(int arg)
        {
            return arg == 0 ? OperandRole.FOCUS_CONTROLLING_SELECT : OperandRole.FOCUS_CONTROLLED_ACTION;
        }

        public Expression getSelectExpression()
        {
            return getLhsExpression();
        }

        public Expression getActionExpression()
        {
            return getRhsExpression();
        }

        public void setStep(Expression step)
        {
            setRhsExpression(step);
        }

        /// <summary>The first step of the path: the start, or the first step of the start if that is a path too.</summary>
        public Expression getFirstStep()
        {
            Expression start = getLhsExpression();
            return start is SlashExpression ? ((SlashExpression)start).getFirstStep() : start;
        }

        /// <summary>The path without its first step.</summary>
        public Expression getRemainingSteps()
        {
            Expression start = getLhsExpression();
            if (start is SlashExpression)
            {
                SlashExpression rest = new SlashExpression(((SlashExpression)start).getRemainingSteps(), getRhsExpression());
                ExpressionTool.copyLocationInfo(start, rest);
                return rest;
            }
            return getRhsExpression();
        }

        /// <summary>Rewrites a path that starts at the context node into one that starts at the root,
        /// when that is known to be equivalent: needs static type analysis.</summary>
        public SlashExpression tryToMakeAbsolute()
        {
            throw needsEngine("SlashExpression.tryToMakeAbsolute");
        }

        public void disableIndexing()
        {
            doNotIndex = true;
        }

        public override string getExpressionName()
        {
            return "pathExpression";
        }

        public override string toShortString()
        {
            return getLhsExpression().toShortString() + "/" + getRhsExpression().toShortString();
        }
    }
}
