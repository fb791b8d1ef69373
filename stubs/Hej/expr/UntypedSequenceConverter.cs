// Plain stand-in for the core engine's UntypedSequenceConverter class: only the members that src/ uses.
using Saxon.Hej.type;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the conversion of the untyped atomic items of the operand to a required type.</summary>
    public class UntypedSequenceConverter : AtomicSequenceConverter
    {
        public UntypedSequenceConverter(Expression sequence, PlainType requiredItemType) : base(sequence, requiredItemType)
        {
        }
    }
}
