// Plain stand-in for the core engine's SlashExpression class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;
using Saxon.Hej.value;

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

        public override Expression simplify()
        {
            simplifyChildren();
            return this;
        }

        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            visitOperands(visitor, contextInfo, false);
            return this;
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            visitOperands(visitor, contextInfo, true);
            return this;
        }

        /// <summary>Type-checks or optimizes the start, then the step with the start's items as context items.</summary>
        private void visitOperands(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, bool optimize)
        {
            IEnumerator<Operand> ops = operands().GetEnumerator();
            for (ContextItemStaticInfo info = contextInfo; ops.MoveNext();
                 info = visitor.getConfiguration().makeContextItemStaticInfo(getLhsExpression().getItemType(), false))
            {
                if (optimize)
                {
                    ops.Current.optimize(visitor, info);
                }
                else
                {
                    ops.Current.typeCheck(visitor, info);
                }
            }
        }

        protected internal override int computeCardinality()
        {
            return Cardinality.multiply(getLhsExpression().getCardinality(), getRhsExpression().getCardinality());
        }

        public override ItemType getItemType()
        {
            return getRhsExpression().getItemType();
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

        public override string getStreamerName()
        {
            return "SlashExpression";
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
