// Plain stand-in for the core engine's Literal class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.value;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an expression whose value is a constant: it keeps the value and returns it.</summary>
    public class Literal : Expression
    {
        /// <summary>
        /// The stub's exportAtomicValue always throws, whereas the engine's Literal writes the
        /// value out to the presenter.
        /// </summary>
        private readonly GroundedValue value;

        public Literal(GroundedValue value)
        {
            this.value = value;
        }

        public static Literal makeLiteral(GroundedValue value)
        {
            if (value is StringValue)
            {
                return new StringLiteral((StringValue)value);
            }
            return new Literal(value);
        }

        public static Literal makeLiteral(GroundedValue value, Expression origin)
        {
            Literal lit = makeLiteral(value);
            ExpressionTool.copyLocationInfo(origin, lit);
            return lit;
        }

        public static Literal makeEmptySequence()
        {
            return new Literal(EmptySequence.getInstance());
        }

        public GroundedValue getGroundedValue()
        {
            return value;
        }

        public static bool isAtomic(Expression exp)
        {
            return exp is Literal && ((Literal)exp).value is AtomicValue;
        }

        public static bool isEmptySequence(Expression exp)
        {
            return exp is Literal && ((Literal)exp).value.getLength() == 0;
        }

        /// <summary>True if exp is a literal whose effective boolean value is the given one.</summary>
        public static bool hasEffectiveBooleanValue(Expression exp, bool value)
        {
            if (exp is Literal)
            {
                return value == ExpressionTool.effectiveBooleanValue(((Literal)exp).value.iterate());
            }
            return false;
        }

        /// <summary>
        /// Always throws here, unlike the engine's version, which writes the atomic value to the
        /// presenter.
        /// </summary>
        public static void exportAtomicValue(AtomicValue value, ExpressionPresenter @out)
        {
            throw needsEngine("Literal.exportAtomicValue");
        }

        protected internal override int computeCardinality()
        {
            int n = value.getLength();
            return n == 0 ? StaticProperty.EMPTY : n == 1 ? StaticProperty.EXACTLY_ONE : StaticProperty.ALLOWS_ONE_OR_MORE;
        }

        protected internal override int computeSpecialProperties()
        {
            return StaticProperty.NO_NODES_NEWLY_CREATED;
        }

        public override int getImplementationMethod()
        {
            return ITERATE_METHOD | EVALUATE_METHOD;
        }

        public override Expression copy(RebindingMap rebindings)
        {
            Literal lit = makeLiteral(value);
            ExpressionTool.copyLocationInfo(this, lit);
            return lit;
        }

        public override Item evaluateItem(XPathContext context)
        {
            return value.head();
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            return value.iterate();
        }

        public override string getExpressionName()
        {
            return "literal";
        }
    }
}
