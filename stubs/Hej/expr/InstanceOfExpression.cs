// Plain stand-in for the core engine's InstanceOfExpression class: only the members that src/ uses.
using Saxon.Hej.type;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an "instance of" test: the operand and the required item type and cardinality.</summary>
    public class InstanceOfExpression : UnaryExpression
    {
        private readonly ItemType targetType;
        private readonly int targetCardinality;

        public InstanceOfExpression(Expression source, SequenceType target) : base(source)
        {
            targetType = target.getPrimaryType();
            targetCardinality = target.getCardinality();
        }

        public ItemType getRequiredItemType()
        {
            return targetType;
        }

        public int getRequiredCardinality()
        {
            return targetCardinality;
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.EXACTLY_ONE;
        }

        public override ItemType getItemType()
        {
            return BuiltInAtomicType.BOOLEAN;
        }
    }
}
