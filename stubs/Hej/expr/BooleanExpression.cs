// Plain stand-in for the core engine's BooleanExpression class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an "and" or "or" expression.</summary>
    public abstract class BooleanExpression : BinaryExpression
    {
        public BooleanExpression(Expression p1, int op, Expression p2) : base(p1, op, p2)
        {
        }

        /// <summary>Adds the terms of a tree of "and" expressions to the list (a single term if exp is not an "and").</summary>
        public static void listAndComponents(Expression exp, IList<Expression> list)
        {
            if (exp is BooleanExpression && ((BooleanExpression)exp).getOperator() == Token.AND)
            {
                foreach (Operand o in exp.operands())
                {
                    listAndComponents(o.getChildExpression(), list);
                }
            }
            else
            {
                list.Add(exp);
            }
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
