// Plain stand-in for the core engine's VennExpression class: only the members that src/ uses.
using Saxon.Hej.expr.parser;
using Saxon.Hej.pattern;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a union, intersect or except expression (operator Token.UNION ...).</summary>
    public class VennExpression : BinaryExpression
    {
        public VennExpression(Expression p1, int op, Expression p2) : base(p1, op, p2)
        {
        }

        public override Expression simplify()
        {
            simplifyChildren();
            return this;
        }

        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            return this;
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            foreach (Operand o in operands())
            {
                o.optimize(visitor, contextInfo);
            }
            return this;
        }

        /// <summary>As many items as either operand, up to as many as both.</summary>
        protected internal override int computeCardinality()
        {
            int c1 = getLhsExpression().getCardinality();
            int c2 = getRhsExpression().getCardinality();
            return Cardinality.union(Cardinality.union(c1, c2), Cardinality.sum(c1, c2));
        }

        public override string getStreamerName()
        {
            return "VennExpression";
        }

        /// <summary>A node test that both operands' node tests pass: the same test, the test for
        /// their common node kind, or node().</summary>
        public override ItemType getItemType()
        {
            ItemType t1 = getLhsExpression().getItemType();
            ItemType t2 = getRhsExpression().getItemType();
            if (t1.Equals(t2))
            {
                return t1;
            }
            if (t1 is NodeTest && t2 is NodeTest && ((NodeTest)t1).getPrimitiveType() == ((NodeTest)t2).getPrimitiveType())
            {
                return NodeKindTest.makeNodeKindTest(((NodeTest)t1).getPrimitiveType());
            }
            return AnyNodeTest.getInstance();
        }

        public override string getExpressionName()
        {
            return "venn";
        }
    }
}
