// Plain stand-in for the core engine's CompareToStringConstant class: only the members that src/ uses.
using Saxon.Hej.expr.sort;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a comparison of a string operand with a string constant, by codepoints.</summary>
    public class CompareToStringConstant : CompareToConstant
    {
        private readonly UnicodeString comparand;

        public CompareToStringConstant(Expression operand, int op, UnicodeString comparand) : base(operand)
        {
            @operator = op;
            this.comparand = comparand;
        }

        public override Expression getRhsExpression()
        {
            return new StringLiteral(new StringValue(comparand));
        }

        public override AtomicComparer getAtomicComparer()
        {
            return CodepointCollatingComparer.getInstance();
        }
    }
}
