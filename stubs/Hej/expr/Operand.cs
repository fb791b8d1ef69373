// Plain stand-in for the core engine's Operand class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the link from a parent expression to one of its operands: it keeps the
    /// parent, the child, the role and (if set) a usage that overrides the role's.</summary>
    public class Operand : IEnumerable<Operand>
    {
        private readonly Expression parentExpression;
        private Expression childExpression;
        private OperandRole role;
        private bool usageSet;
        private OperandUsage usage;

        public Operand(Expression parentExpression, Expression childExpression, OperandRole role)
        {
            this.parentExpression = parentExpression;
            this.role = role;
            setChildExpression(childExpression);
        }

        public Expression getParentExpression()
        {
            return parentExpression;
        }

        public Expression getChildExpression()
        {
            return childExpression;
        }

        public void setChildExpression(Expression childExpression)
        {
            if (childExpression != this.childExpression)
            {
                this.childExpression = childExpression;
                if (parentExpression != null)
                {
                    parentExpression.adoptChildExpression(childExpression);
                }
            }
        }

        public OperandRole getOperandRole()
        {
            return role;
        }

        public void setOperandRole(OperandRole role)
        {
            this.role = role;
        }

        public OperandUsage getUsage()
        {
            return usageSet ? usage : role.getUsage();
        }

        public void setUsage(OperandUsage usage)
        {
            this.usage = usage;
            usageSet = true;
        }

        public SequenceType getRequiredType()
        {
            return role.getRequiredType();
        }

        public bool hasSameFocus()
        {
            return role.hasSameFocus();
        }

        public bool setsNewFocus()
        {
            return role.setsNewFocus();
        }

        public bool hasSpecialFocusRules()
        {
            return role.hasSpecialFocusRules();
        }

        public bool isHigherOrder()
        {
            return role.isHigherOrder();
        }

        public bool isEvaluatedRepeatedly()
        {
            return role.isEvaluatedRepeatedly();
        }

        public bool isInChoiceGroup()
        {
            return role.isInChoiceGroup();
        }

        public void typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            setChildExpression(childExpression.typeCheck(visitor, contextInfo));
        }

        public void optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            setChildExpression(childExpression.optimize(visitor, contextInfo));
        }

        /// <summary>An operand, seen as a collection of operands, holds just itself.</summary>
        public IEnumerator<Operand> GetEnumerator()
        {
            yield return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The usage implied by a required item type: absorption for atomic types (the
        /// operand is atomized), navigation otherwise.</summary>
        public static OperandUsage typeDeterminedUsage(ItemType type)
        {
            if (type is AtomicType || type is PlainType)
            {
                return OperandUsage.ABSORPTION;
            }
            return OperandUsage.NAVIGATION;
        }
    }
}
