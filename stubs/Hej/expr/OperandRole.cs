// Plain stand-in for the core engine's OperandRole class: only the members that src/ uses.
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for how a parent expression uses one of its operands: a set of flags, a usage
    /// and the required type.</summary>
    public class OperandRole
    {
        public const int SETS_NEW_FOCUS = 1;
        public const int USES_NEW_FOCUS = 2;
        public const int HIGHER_ORDER = 4;
        public const int IN_CHOICE_GROUP = 8;
        public const int CONSTRAINED_CLASS = 16;
        /// <summary>
        /// Bit 32 has no constant here, so no role made from these constants sets it.
        /// </summary>
        public const int HAS_SPECIAL_FOCUS_RULES = 64;

        public static readonly OperandRole SAME_FOCUS_ACTION = new OperandRole(0, OperandUsage.TRANSMISSION, SequenceType.ANY_SEQUENCE);
        public static readonly OperandRole FOCUS_CONTROLLING_SELECT = new OperandRole(SETS_NEW_FOCUS, OperandUsage.INSPECTION, SequenceType.ANY_SEQUENCE);
        public static readonly OperandRole FOCUS_CONTROLLED_ACTION = new OperandRole(USES_NEW_FOCUS | HIGHER_ORDER, OperandUsage.TRANSMISSION, SequenceType.ANY_SEQUENCE);
        public static readonly OperandRole INSPECT = new OperandRole(0, OperandUsage.INSPECTION, SequenceType.ANY_SEQUENCE);
        public static readonly OperandRole ATOMIC_SEQUENCE = new OperandRole(0, OperandUsage.ABSORPTION, SequenceType.ATOMIC_SEQUENCE);
        public static readonly OperandRole SINGLE_ATOMIC = new OperandRole(0, OperandUsage.ABSORPTION, SequenceType.SINGLE_ATOMIC);
        public static readonly OperandRole NAVIGATE = new OperandRole(0, OperandUsage.NAVIGATION, SequenceType.ANY_SEQUENCE);

        private readonly int properties;
        private readonly OperandUsage usage;
        private readonly SequenceType requiredType;

        public OperandRole(int properties, OperandUsage usage) : this(properties, usage, SequenceType.ANY_SEQUENCE)
        {
        }

        public OperandRole(int properties, OperandUsage usage, SequenceType requiredType)
        {
            this.properties = properties;
            this.usage = usage;
            this.requiredType = requiredType;
        }

        public bool setsNewFocus()
        {
            return (properties & SETS_NEW_FOCUS) != 0;
        }

        public bool hasSameFocus()
        {
            return (properties & (USES_NEW_FOCUS | HAS_SPECIAL_FOCUS_RULES)) == 0;
        }

        public bool hasSpecialFocusRules()
        {
            return (properties & HAS_SPECIAL_FOCUS_RULES) != 0;
        }

        public bool isHigherOrder()
        {
            return (properties & HIGHER_ORDER) != 0;
        }

        public bool isEvaluatedRepeatedly()
        {
            return (properties & (USES_NEW_FOCUS | HIGHER_ORDER)) != 0;
        }

        public bool isInChoiceGroup()
        {
            return (properties & IN_CHOICE_GROUP) != 0;
        }

        public bool isConstrainedClass()
        {
            return (properties & CONSTRAINED_CLASS) != 0;
        }

        public OperandUsage getUsage()
        {
            return usage;
        }

        public SequenceType getRequiredType()
        {
            return requiredType;
        }
    }
}
