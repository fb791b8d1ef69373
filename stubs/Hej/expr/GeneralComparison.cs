// Plain stand-in for the core engine's GeneralComparison class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a general comparison (=, !=, &lt;, ...): it keeps its operands, the
    /// operator, the singleton operator, the comparer and the results of static analysis.</summary>
    public class GeneralComparison : BinaryExpression, ComparisonExpression
    {
        protected int singletonOperator;
        protected AtomicComparer comparer;
        protected bool runtimeCheckNeeded = true;
        protected int comparisonCardinality = MANY_TO_MANY;
        public const int MANY_TO_MANY = 2;

        public GeneralComparison(Expression p0, int op, Expression p1) : base(p0, op, p1)
        {
            singletonOperator = getCorrespondingSingletonOperator(op);
        }

        /// <summary>The value-comparison operator (FEQ ...) that matches a general-comparison operator (EQUALS ...).</summary>
        public static int getCorrespondingSingletonOperator(int op)
        {
            switch (op)
            {
                case Token.EQUALS:
                    return Token.FEQ;
                case Token.NE:
                    return Token.FNE;
                case Token.LT:
                    return Token.FLT;
                case Token.LE:
                    return Token.FLE;
                case Token.GT:
                    return Token.FGT;
                case Token.GE:
                    return Token.FGE;
                default:
                    return op;
            }
        }

        public int getSingletonOperator()
        {
            return singletonOperator;
        }

        public AtomicComparer getAtomicComparer()
        {
            return comparer;
        }

        public void setAtomicComparer(AtomicComparer comparer)
        {
            this.comparer = comparer;
        }

        public bool convertsUntypedToOther()
        {
            return true;
        }

        public int getComparisonCardinality()
        {
            return comparisonCardinality;
        }

        public void setComparisonCardinality(int card)
        {
            comparisonCardinality = card;
        }

        public bool needsRuntimeCheck()
        {
            return runtimeCheckNeeded;
        }

        public void setNeedsRuntimeCheck(bool needsCheck)
        {
            runtimeCheckNeeded = needsCheck;
        }

        protected internal virtual GeneralComparison getInverseComparison()
        {
            GeneralComparison gc = new GeneralComparison(getRhsExpression(), Token.inverse(@operator), getLhsExpression());
            gc.setRetainedStaticContext(getRetainedStaticContext());
            return gc;
        }

        protected internal virtual string tag()
        {
            return "gc";
        }

        /// <summary>Compares two atomic values under general-comparison rules. Untyped atomic values
        /// would first have to be converted to the other operand's type, which needs the full engine.</summary>
        public static bool compare(AtomicValue a0, int op, AtomicValue a1, AtomicComparer comparer,
            bool checkTypes, XPathContext context, NamespaceResolver nsResolver)
        {
            if (a0 is UntypedAtomicValue || a1 is UntypedAtomicValue)
            {
                throw needsEngine("GeneralComparison.compare on untyped atomic values");
            }
            return ValueComparison.compare(a0, op, a1, comparer, checkTypes);
        }

        public override string getExpressionName()
        {
            return "generalComparison";
        }
    }
}
