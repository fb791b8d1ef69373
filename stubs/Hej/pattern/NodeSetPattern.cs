// Plain stand-in for the core engine's NodeSetPattern: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.pattern
{
    /// <summary>A pattern given by an expression: a node matches when it is one of the nodes the expression selects.</summary>
    public class NodeSetPattern : Pattern
    {
        private readonly Expression selectionExpression;

        public NodeSetPattern(Expression selectionExpression)
        {
            this.selectionExpression = selectionExpression;
        }

        public Expression getSelectionExpression()
        {
            return selectionExpression;
        }

        public override bool matches(Item item, XPathContext context)
        {
            SequenceIterator iter = selectionExpression.iterate(context);
            Item n;
            while ((n = iter.next()) != null)
            {
                if (n.Equals(item))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool isMotionless()
        {
            return false;
        }

        public override ItemType getItemType()
        {
            return selectionExpression.getItemType();
        }
    }
}
