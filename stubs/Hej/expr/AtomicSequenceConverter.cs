// Plain stand-in for the core engine's AtomicSequenceConverter class: only the members that src/ uses.
using Saxon.Hej.type;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the conversion of each atomic item of the operand to a required type.</summary>
    public class AtomicSequenceConverter : UnaryExpression
    {
        private readonly PlainType requiredItemType;

        public AtomicSequenceConverter(Expression sequence, PlainType requiredItemType) : base(sequence)
        {
            this.requiredItemType = requiredItemType;
        }

        /// <summary>Chooses the converter at compile time: needs the engine's conversion rules.</summary>
        public void allocateConverterStatically(Configuration config, bool allowNull)
        {
            throw needsEngine("AtomicSequenceConverter.allocateConverterStatically");
        }

        public override string getExpressionName()
        {
            return "convert";
        }
    }
}
