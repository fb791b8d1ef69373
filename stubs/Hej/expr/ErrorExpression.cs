// Plain stand-in for the core engine's ErrorExpression class: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an expression that raises a stored error when it is evaluated.</summary>
    public class ErrorExpression : Expression
    {
        private readonly XmlProcessingError exception;

        public ErrorExpression(XmlProcessingError exception)
        {
            this.exception = exception;
        }

        public override Item evaluateItem(XPathContext context)
        {
            throw new XPathException(exception.getMessage());
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            throw new XPathException(exception.getMessage());
        }

        public override string getExpressionName()
        {
            return "errorExpr";
        }
    }
}
