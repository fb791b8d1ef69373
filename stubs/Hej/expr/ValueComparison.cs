// Plain stand-in for the core engine's ValueComparison class: only the members that src/ uses.
using System;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.value;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a value comparison (eq, ne, lt, le, gt, ge): it keeps its operands,
    /// operator, comparer and the result to give when an operand is empty.</summary>
    public class ValueComparison : BinaryExpression, ComparisonExpression
    {
        private AtomicComparer comparer;
        private BooleanValue resultWhenEmpty;

        public ValueComparison(Expression p0, int op, Expression p1) : base(p0, op, p1)
        {
        }

        public AtomicComparer getAtomicComparer()
        {
            return comparer;
        }

        public int getSingletonOperator()
        {
            return @operator;
        }

        public bool convertsUntypedToOther()
        {
            return false;
        }

        public BooleanValue getResultWhenEmpty()
        {
            return resultWhenEmpty;
        }

        /// <summary>Compares two atomic values with a value-comparison operator (FEQ, FNE, FLT ...)
        /// using the given comparer.</summary>
        public static bool compare(AtomicValue v0, int op, AtomicValue v1, AtomicComparer comparer, bool checkTypes)
        {
            switch (op)
            {
                case Token.FEQ:
                    return comparer.comparesEqual(v0, v1);
                case Token.FNE:
                    return !comparer.comparesEqual(v0, v1);
                case Token.FGT:
                    return comparer.compareAtomicValues(v0, v1) > 0;
                case Token.FLT:
                    return comparer.compareAtomicValues(v0, v1) < 0;
                case Token.FGE:
                    return comparer.compareAtomicValues(v0, v1) >= 0;
                case Token.FLE:
                    return comparer.compareAtomicValues(v0, v1) <= 0;
                default:
                    throw new ArgumentException("Unknown value comparison operator " + op);
            }
        }

        public override AtomicValue evaluateItem(XPathContext context)
        {
            throw needsEngine("ValueComparison.evaluateItem");
        }

        public override string getExpressionName()
        {
            return "valueComparison";
        }
    }
}
