// Plain stand-in for the core engine's DocumentSorter class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for the sorting of the operand's nodes into document order, removing duplicates.</summary>
    public class DocumentSorter : UnaryExpression
    {
        public DocumentSorter(Expression @base) : base(@base)
        {
        }

        protected internal override int computeSpecialProperties()
        {
            return getBaseExpression().getSpecialProperties() | StaticProperty.ORDERED_NODESET;
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            return new DocumentOrderIterator(getBaseExpression().iterate(context), GlobalOrderComparer.getInstance());
        }

        public override string getExpressionName()
        {
            return "docOrder";
        }
    }
}
